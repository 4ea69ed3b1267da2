/*
 * Holds a spin box's current value, lower bound, upper bound, step and number of decimal places as
 * WPF dependency properties on a PrDependencyObject, so each one can be bound on its own. The
 * static constructor registers all five properties once for the type. Each change callback passes
 * the changed property's name to the inherited OnPropertyChanged, and each CLR property is a plain
 * GetValue/SetValue wrapper. No coercion or validation is registered, so the five values never
 * constrain one another: NumericValue 150 stays 150 even with the default NumericMaximum of 100.
 */
using System;
using System.Windows;

namespace Intercom.SuperPrint {
	/// <summary>
	/// スピンボックス情報データクラス
	/// </summary>
	public class PrNumericUpDownData : PrDependencyObject {
		/// <summary>
		/// スピンボックスのプロパティ情報
		/// </summary>
		public static readonly DependencyProperty NumericValueProperty;
		/// <summary>
		/// Like the field above, these identifiers are assigned only in the static constructor;
		/// registering the same name twice on this type would make DependencyProperty.Register
		/// throw.
		/// </summary>
		public static readonly DependencyProperty NumericMinimumProperty;
		public static readonly DependencyProperty NumericMaximumProperty;
		public static readonly DependencyProperty NumericChangeProperty;
		public static readonly DependencyProperty NumericDecimalPlacesProperty;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		static PrNumericUpDownData () {
			try {
				// The defaults are written as decimal because WPF requires a metadata default to
				// match the registered type exactly, and a bare 0 literal would be an int. The
				// defaults are value 0, minimum 0, maximum 100 and step 1.
				NumericValueProperty = DependencyProperty.Register ("NumericValue", typeof (decimal), typeof (PrNumericUpDownData), new PropertyMetadata (new decimal (0), new PropertyChangedCallback (ONumericValueChanged)));
				NumericMinimumProperty = DependencyProperty.Register ("NumericMinimum", typeof (decimal), typeof (PrNumericUpDownData), new PropertyMetadata (new decimal (0), new PropertyChangedCallback (OnNumericMinimumChanged)));
				NumericMaximumProperty = DependencyProperty.Register ("NumericMaximum", typeof (decimal), typeof (PrNumericUpDownData), new PropertyMetadata (new decimal (100), new PropertyChangedCallback (OnNumericMaximumChanged)));
				NumericChangeProperty = DependencyProperty.Register ("NumericChange", typeof (decimal), typeof (PrNumericUpDownData), new PropertyMetadata (new decimal (1), new PropertyChangedCallback (OnNumericChangeChanged)));
				NumericDecimalPlacesProperty = DependencyProperty.Register ("NumericDecimalPlaces", typeof (int), typeof (PrNumericUpDownData), new PropertyMetadata (0, new PropertyChangedCallback (OnNumericDecimalPlacesChanged)));
			}
			catch (Exception e) {
				// Thrown from a static constructor, this exception reaches callers wrapped in a
				// TypeInitializationException, and the type then stays unusable for the rest of
				// the application domain.
				throw new Exception( "スピンボックス情報クラスの初期化に失敗しました。\r\n" + e.Message, e);
			}
		}

		/// <summary>
		/// スピンボックスのプロパティ NumericValue が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void ONumericValueChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// WPF calls this only when the stored value actually changes. If obj is not a
			// PrNumericUpDownData, the as-cast yields null and the resulting exception is
			// swallowed, as is any exception from OnPropertyChanged, so no notification is raised.
			try {
				(obj as PrNumericUpDownData).OnPropertyChanged ("NumericValue");
			}
			catch {
			}
		}
		/// <summary>
		/// スピンボックスのプロパティ NumericValue
		/// </summary>
		public decimal NumericValue {
			// The unboxing cast to decimal holds because SetValue rejects any value that is not of
			// the registered decimal type.
			get { return (decimal)GetValue (NumericValueProperty); }
			set { SetValue (NumericValueProperty, value); }
		}
		/// <summary>
		/// スピンボックスのプロパティ NumericMinimum が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void OnNumericMinimumChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrNumericUpDownData).OnPropertyChanged ("NumericMinimum");
			}
			catch {
			}
		}
		/// <summary>
		/// スピンボックスのプロパティ NumericMinimum
		/// </summary>
		public decimal NumericMinimum {
			get { return (decimal)GetValue (NumericMinimumProperty); }
			set { SetValue (NumericMinimumProperty, value); }
		}
		/// <summary>
		/// スピンボックスのプロパティ NumericMaximum が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void OnNumericMaximumChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrNumericUpDownData).OnPropertyChanged ("NumericMaximum");
			}
			catch {
			}
		}
		/// <summary>
		/// スピンボックスのプロパティ NumericMaximum
		/// </summary>
		public decimal NumericMaximum {
			// Nothing ties NumericMaximum to NumericMinimum, so a maximum below the minimum is
			// stored as given.
			get { return (decimal)GetValue (NumericMaximumProperty); }
			set { SetValue (NumericMaximumProperty, value); }
		}

		/// <summary>
		/// スピンボックスのプロパティ NumericChange が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void OnNumericChangeChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrNumericUpDownData).OnPropertyChanged ("NumericChange");
			}
			catch {
			}
		}
		/// <summary>
		/// スピンボックスのプロパティ NumericChange
		/// </summary>
		public decimal NumericChange {
			// The step defaults to 1 and is not checked for zero or sign.
			get { return (decimal)GetValue (NumericChangeProperty); }
			set { SetValue (NumericChangeProperty, value); }
		}

		/// <summary>
		/// スピンボックスのプロパティ NumericDecimalPlaces が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void OnNumericDecimalPlacesChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrNumericUpDownData).OnPropertyChanged ("NumericDecimalPlaces");
			}
			catch {
			}
		}
		/// <summary>
		/// スピンボックスのプロパティ NumericDecimalPlaces
		/// </summary>
		public int NumericDecimalPlaces {
			// Unboxed as int, matching its registration; any int, including a negative one, is
			// accepted.
			get { return (int)GetValue (NumericDecimalPlacesProperty); }
			set { SetValue (NumericDecimalPlacesProperty, value); }
		}
	}
}
