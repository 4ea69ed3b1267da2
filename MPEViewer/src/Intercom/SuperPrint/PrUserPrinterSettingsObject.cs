/*
 * Mirrors a PrUserPrinterSettings object as WPF dependency properties: the object itself, plus
 * seven separate properties for its economize flag and rate, saving method, color, duplex, booklet
 * and long-side binding flags. The composite UserPrinterSettings setter spreads an object's fields
 * into those properties and then stores it. Its getter writes the properties back into the stored
 * object, or into a fresh one. Each change callback forwards its own property name to the
 * inherited OnPropertyChanged, so bindings can follow either the individual values or the whole
 * object. The separate properties always win on read.
 */
using System;
using System.Windows;

namespace Intercom.SuperPrint {
	/// <summary>
	/// ユーザー別プリンター設定リストのデータオブジェクト
	/// </summary>
	public class PrUserPrinterSettingsObject : PrDependencyObject {
		/// <summary>
		/// ユーザー別プリンター設定のデータ
		/// </summary>
		public static readonly DependencyProperty UserPrinterSettingsProperty;
		/// <summary>
		/// Each backs one PrUserPrinterSettings field; note that UPSEconomizeRate maps to SaveRate
		/// and UPSEconomizeEnabled maps to Enabled.
		/// </summary>
		public static readonly DependencyProperty UPSEconomizeEnabledProperty;
		public static readonly DependencyProperty UPSEconomizeRateProperty;
		public static readonly DependencyProperty UPSSavingMethodProperty;
		public static readonly DependencyProperty UPSColorFlagProperty;
		public static readonly DependencyProperty UPSDuplexFlagProperty;
		public static readonly DependencyProperty UPSBookletModeProperty;
		public static readonly DependencyProperty UPSIsBindLongSideProperty;

		/// <summary>
		//// コンストラクタ
		/// </summary>
		static PrUserPrinterSettingsObject () {
			// The defaults are economize on at rate 25, saving method 0, color on, duplex and
			// booklet off, and binding on the long side. An object read before any assignment
			// carries exactly these values.
			try {
				// ユーザー別プリンター設定のデータ
				UserPrinterSettingsProperty = DependencyProperty.Register ("UserPrinterSettings", typeof (PrUserPrinterSettings), typeof (PrUserPrinterSettingsObject), new PropertyMetadata (null, new PropertyChangedCallback (OnUserPrinterSettingsChanged)));
				UPSEconomizeEnabledProperty = DependencyProperty.Register ("UPSEconomizeEnabled", typeof (Boolean), typeof (PrUserPrinterSettingsObject), new PropertyMetadata (true, new PropertyChangedCallback (OnUPSEconomizeEnabledChanged)));
				UPSEconomizeRateProperty = DependencyProperty.Register ("UPSEconomizeRate", typeof (Int32), typeof (PrUserPrinterSettingsObject), new PropertyMetadata (25, new PropertyChangedCallback (OnUPSEconomizeRateChanged)));
				UPSSavingMethodProperty = DependencyProperty.Register ("UPSSavingMethod", typeof (Int32), typeof (PrUserPrinterSettingsObject), new PropertyMetadata (0, new PropertyChangedCallback (OnUPSSavingMethodChanged)));
				UPSColorFlagProperty = DependencyProperty.Register ("UPSColorFlag", typeof (Boolean), typeof (PrUserPrinterSettingsObject), new PropertyMetadata (true, new PropertyChangedCallback (OnUPSColorFlagChanged)));
				UPSDuplexFlagProperty = DependencyProperty.Register ("UPSDuplexFlag", typeof (Boolean), typeof (PrUserPrinterSettingsObject), new PropertyMetadata (false, new PropertyChangedCallback (OnUPSDuplexFlagChanged)));
				UPSBookletModeProperty = DependencyProperty.Register ("UPSBookletMode", typeof (Boolean), typeof (PrUserPrinterSettingsObject), new PropertyMetadata (false, new PropertyChangedCallback (OnUPSBookletModeChanged)));
				// The callback registered here is named OnUPSIsBindLongSide and follows the same
				// pattern as the others.
				UPSIsBindLongSideProperty = DependencyProperty.Register ("UPSIsBindLongSide", typeof (Boolean), typeof (PrUserPrinterSettingsObject), new PropertyMetadata (true, new PropertyChangedCallback (OnUPSIsBindLongSide)));
			}
			catch (Exception e) {
				// Surfaces as a TypeInitializationException, after which the type cannot be used.
				throw new Exception( "ユーザー別プリンター設定オブジェクトクラスの初期化に失敗しました。\r\n" + e.Message, e);
			}
		}

		/// <summary>
		/// プロパティ UserPrinterSettings が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void OnUserPrinterSettingsChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Runs only on an actual change. A null as-cast or any exception from
			// OnPropertyChanged is swallowed silently.
			try {
				(obj as PrUserPrinterSettingsObject).OnPropertyChanged ("UserPrinterSettings");
			}
			catch {
			}
		}

		/// <summary>
		/// ユーザー別プリンター設定のデータ
		/// </summary>
		public PrUserPrinterSettings UserPrinterSettings {
			// Example: with UPSColorFlag false and a stored object whose ColorFlag was set to true
			// directly, the getter returns ColorFlag false, because each line below copies from
			// the dependency properties.
			get {
				// The same instance is mutated and returned each time, not a copy; a new one while
				// none is stored.
				PrUserPrinterSettings setting = GetValue (UserPrinterSettingsProperty) as PrUserPrinterSettings ?? new PrUserPrinterSettings ();
				setting.SaveRate = UPSEconomizeRate;
				setting.Enabled = UPSEconomizeEnabled;
				setting.ColorFlag = UPSColorFlag;
				setting.DuplexFlag = UPSDuplexFlag;
				setting.BookletMode = UPSBookletMode;
				setting.IsBindLongSide = UPSIsBindLongSide;
				setting.SavingMethod = UPSSavingMethod;
				// A fresh object built while nothing is stored is not saved, so edits to it
				// persist only if it is passed back through the setter.
				return setting;
			}
			// value must not be null: its fields are read first, so a null throws before anything
			// is stored.
			set {
				// The fields are copied before the object is stored, so each changed field
				// notifies before UserPrinterSettings does.
				UPSEconomizeRate = value.SaveRate;
				UPSEconomizeEnabled = value.Enabled;
				UPSColorFlag = value.ColorFlag;
				UPSDuplexFlag = value.DuplexFlag;
				UPSBookletMode = value.BookletMode;
				UPSIsBindLongSide = value.IsBindLongSide;
				UPSSavingMethod = value.SavingMethod;

				// The comparison is by reference, so storing back the instance returned by the
				// getter raises no UserPrinterSettings callback.
				SetValue (UserPrinterSettingsProperty, value);
			}
		}

		/// <summary>
		/// 印刷サイズ拡大・縮小を行う・行わないかのフラグ (bool 値)
		/// </summary>
		private static void OnUPSEconomizeEnabledChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrUserPrinterSettingsObject).OnPropertyChanged ("UPSEconomizeEnabled");
			}
			catch {
			}
		}
		/// <summary>
		/// 印刷サイズ拡大・縮小を行う・行わないかのフラグ (bool 値) の取得設定
		/// </summary>
		public bool UPSEconomizeEnabled {
			get { return (bool)GetValue (UPSEconomizeEnabledProperty); }
			set { SetValue (UPSEconomizeEnabledProperty, value); }
		}

		/// <summary>
		/// 印刷サイズ拡大・縮小の割合 (int 型)
		/// </summary>
		private static void OnUPSEconomizeRateChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Raised only when the stored rate actually changes.
			try {
				(obj as PrUserPrinterSettingsObject).OnPropertyChanged ("UPSEconomizeRate");
			}
			catch {
			}
		}
		/// <summary>
		/// 印刷サイズ拡大・縮小の割合 (int 型) の取得設定
		/// </summary>
		public int UPSEconomizeRate {
			// No range is enforced; the stored int is copied unchanged into SaveRate by the
			// composite getter.
			get { return (int)GetValue (UPSEconomizeRateProperty); }
			set { SetValue (UPSEconomizeRateProperty, value); }
		}

		/// <summary>
		/// カラーフラグ (bool 値)
		/// </summary>
		private static void OnUPSColorFlagChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrUserPrinterSettingsObject).OnPropertyChanged ("UPSColorFlag");
			}
			catch {
			}
		}
		/// <summary>
		/// カラーフラグ (bool 値) の取得設定
		/// </summary>
		public bool UPSColorFlag {
			get { return (bool)GetValue (UPSColorFlagProperty); }
			set { SetValue (UPSColorFlagProperty, value); }
		}

		/// <summary>
		/// 両面印刷フラグ (bool 値)
		/// </summary>
		private static void OnUPSDuplexFlagChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrUserPrinterSettingsObject).OnPropertyChanged ("UPSDuplexFlag");
			}
			catch {
			}
		}
		/// <summary>
		/// 両面印刷フラグ (bool 値)　の取得設定
		/// </summary>
		public bool UPSDuplexFlag {
			// Copied into DuplexFlag by the composite getter; defaults to false.
			get { return (bool)GetValue (UPSDuplexFlagProperty); }
			set { SetValue (UPSDuplexFlagProperty, value); }
		}

		/// <summary>
		/// 冊子印刷モード情報 (Boolean)
		/// </summary>
		private static void OnUPSBookletModeChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrUserPrinterSettingsObject).OnPropertyChanged ("UPSBookletMode");
			}
			catch {
			}
		}

		/// <summary>
		/// 冊子印刷モード情報 (Boolean) の取得設定
		/// </summary>
		public bool UPSBookletMode {
			// Copied into BookletMode by the composite getter; defaults to false.
			get { return (bool)GetValue (UPSBookletModeProperty); }
			set { SetValue (UPSBookletModeProperty, value); }
		}

		/// <summary>
		/// 綴じ方向情報 (Boolean)
		/// </summary>
		private static void OnUPSIsBindLongSide (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrUserPrinterSettingsObject).OnPropertyChanged ("UPSIsBindLongSide");
			}
			catch {
			}
		}

		/// <summary>
		/// 綴じ方向情報　(Boolean) の取得設定
		/// </summary>
		public bool UPSIsBindLongSide {
			// Copied into IsBindLongSide by the composite getter; defaults to true.
			get { return (bool)GetValue (UPSIsBindLongSideProperty); }
			set { SetValue (UPSIsBindLongSideProperty, value); }
		}

		/// <summary>
		/// 印刷サイズ拡大・縮小方法について
		/// </summary>
		private static void OnUPSSavingMethodChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrUserPrinterSettingsObject).OnPropertyChanged ("UPSSavingMethod");
			}
			catch {
			}
		}

		/// <summary>
		/// 印刷サイズ拡大・縮小方法について の取得設定
		/// </summary>
		public int UPSSavingMethod {
			// Copied into SavingMethod by the composite getter; defaults to 0.
			get { return (int)GetValue (UPSSavingMethodProperty); }
			set { SetValue (UPSSavingMethodProperty, value); }
		}
	}
}
