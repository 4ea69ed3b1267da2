using System;
using System.Windows;

namespace Intercom.SuperPrint {
	/// <summary>
	/// データオブジェクト
	/// </summary>
	public class PrIntData : PrDependencyObject {
		/// <summary>
		/// データ情報のプロパティ
		/// </summary>
		public static readonly DependencyProperty IntDataProperty;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		static PrIntData () {
			// Registration happens once per type, on first use. Any failure is wrapped with a
			// readable message.
			try {
				// プロパティマッピングの登録
				IntDataProperty = DependencyProperty.Register ("IntData", typeof (Int32), typeof (PrIntData), new PropertyMetadata (0, new PropertyChangedCallback (OnIntDataChanged)));
			}
			catch (Exception e) {
				throw new Exception( "int 型オブジェクトクラスの初期化に失敗しました。\r\n" + e.Message, e);
			}
		}

		/// <summary>
		/// プロパティ IntData が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void OnIntDataChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Exceptions from the notification are swallowed so that setting IntData never throws
			// here.
			try {
				(obj as PrIntData).OnPropertyChanged ("IntData");
			}
			catch {
			}
		}

		/// <summary>
		/// データ情報のプロパティ
		/// </summary>
		public int IntData {
			// The default is 0 until a value is set.
			get { return (int)GetValue (IntDataProperty); }
			set { SetValue (IntDataProperty, value); }
		}
	}
}
