using System;
using System.Windows;

namespace Intercom.SuperPrint {
	/// <summary>
	/// データオブジェクト
	/// </summary>
	public class PrBoolData : PrDependencyObject {
		/// <summary>
		/// データ情報のプロパティ
		/// </summary>
		public static readonly DependencyProperty BoolDataProperty;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		static PrBoolData () {
			// Registration happens once per type, on first use. Any failure is wrapped with a
			// readable message.
			try {
				// プロパティマッピングの登録
				BoolDataProperty = DependencyProperty.Register ("BoolData", typeof (Boolean), typeof (PrBoolData), new PropertyMetadata (false, new PropertyChangedCallback (OnBoolDataChanged)));
			}
			catch (Exception e) {
				throw new Exception( "bool 型オブジェクトクラスの初期化に失敗しました。\r\n" + e.Message, e);
			}
		}

		/// <summary>
		/// プロパティ BoolData が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void OnBoolDataChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Exceptions from the notification are swallowed so that setting BoolData never throws
			// here.
			try {
				(obj as PrBoolData).OnPropertyChanged ("BoolData");
			}
			catch {
			}
		}

		/// <summary>
		/// データ情報のプロパティ
		/// </summary>
		public bool BoolData {
			// The default is false until a value is set.
			get { return (bool)GetValue (BoolDataProperty); }
			set { SetValue (BoolDataProperty, value); }
		}
	}
}
