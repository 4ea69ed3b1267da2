/*
 * Wraps a single string in the StringData dependency property on a PrDependencyObject. Its change
 * callback passes "StringData" to the inherited OnPropertyChanged.
 */
using System;
using System.Windows;

namespace Intercom.SuperPrint {
	/// <summary>
	/// データオブジェクト
	/// </summary>
	public class PrStringData : PrDependencyObject {
		/// <summary>
		/// データ情報のプロパティ
		/// </summary>
		public static readonly DependencyProperty StringDataProperty;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		static PrStringData () {
			try {
				// プロパティマッピングの登録
				StringDataProperty = DependencyProperty.Register ("StringData", typeof (String), typeof (PrStringData), new PropertyMetadata ("", new PropertyChangedCallback (OnStringDataChanged)));
			}
			catch (Exception e) {
				throw new Exception( "string 型オブジェクトクラスの初期化に失敗しました。\r\n" + e.Message, e);
			}
		}

		/// <summary>
		/// プロパティ StringData が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void OnStringDataChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrStringData).OnPropertyChanged ("StringData");
			}
			catch {
			}
		}

		/// <summary>
		/// データ情報のプロパティ
		/// </summary>
		public string StringData {
			// The as-cast lets a null stored through the setter come back as null instead of
			// throwing.
			get { return GetValue (StringDataProperty) as string; }
			set { SetValue (StringDataProperty, value); }
		}
	}
}
