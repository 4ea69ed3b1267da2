/*
 * Mirrors a PrPrinterSettings object as WPF dependency properties: the object itself, plus seven
 * separate properties for its four duplex reverse modes, economize flag, economize rate and saving
 * method, so each field can be bound and notified on its own. The composite PSPrinterSettings
 * property links the two views. Its setter spreads the object's fields into the separate
 * properties and then stores the object; its getter copies the separate properties back into the
 * stored object, or into a fresh one. Each change callback forwards its own property name to the
 * inherited OnPropertyChanged. The separate properties therefore decide what the getter reports.
 */
using System;
using System.Windows;

namespace Intercom.SuperPrint {
	/// <summary>
	/// プリンター設定リストのデータオブジェクト
	/// </summary>
	public class PrPrinterSettingsObject : PrDependencyObject {
		/// <summary>
		/// プリンター設定リストのデータ
		/// </summary>
		public static readonly DependencyProperty PSPrinterSettingsProperty;
		/// <summary>
		/// Each of these backs one field of PrPrinterSettings and is kept in step with that field
		/// only through the PSPrinterSettings accessors.
		/// </summary>
		public static readonly DependencyProperty PSPortraitLongSideReverseModeProperty;
		public static readonly DependencyProperty PSPortraitShortSideReverseModeProperty;
		public static readonly DependencyProperty PSLandscapeLongSideReverseModeProperty;
		public static readonly DependencyProperty PSLandscapeShortSideReverseModeProperty;
		public static readonly DependencyProperty PSEconomizeEnabledProperty;
		public static readonly DependencyProperty PSEconomizeRateProperty;
		public static readonly DependencyProperty PSSavingMethodProperty;

		/// <summary>
		//// コンストラクタ
		/// </summary>
		static PrPrinterSettingsObject () {
			// The remaining defaults are economize disabled at rate 25 and saving method 0, so an
			// object read before any assignment carries exactly these values.
			try {
				// プリンター設定リストのデータ
				PSPrinterSettingsProperty = DependencyProperty.Register ("PSPrinterSettings", typeof (PrPrinterSettings), typeof (PrPrinterSettingsObject), new PropertyMetadata (null, new PropertyChangedCallback (OnPSPrinterSettingsChanged)));
				// Every reverse mode starts as DuplexMode.normal until a PrPrinterSettings is
				// assigned.
				PSPortraitLongSideReverseModeProperty = DependencyProperty.Register ("PSPortraitLongSideReverseMode", typeof (PrPrinterSettings.DuplexMode), typeof (PrPrinterSettingsObject), new PropertyMetadata (PrPrinterSettings.DuplexMode.normal, new PropertyChangedCallback (OnPSPortraitLongSideReverseModeChanged)));
				PSPortraitShortSideReverseModeProperty = DependencyProperty.Register ("PSPortraitShortSideReverseMode", typeof (PrPrinterSettings.DuplexMode), typeof (PrPrinterSettingsObject), new PropertyMetadata (PrPrinterSettings.DuplexMode.normal, new PropertyChangedCallback (OnPSPortraitShortSideReverseModeChanged)));
				PSLandscapeLongSideReverseModeProperty = DependencyProperty.Register ("PSLandscapeLongSideReverseMode", typeof (PrPrinterSettings.DuplexMode), typeof (PrPrinterSettingsObject), new PropertyMetadata (PrPrinterSettings.DuplexMode.normal, new PropertyChangedCallback (OnPSLandscapeLongSideReverseModeChanged)));
				PSLandscapeShortSideReverseModeProperty = DependencyProperty.Register ("PSLandscapeShortSideReverseMode", typeof (PrPrinterSettings.DuplexMode), typeof (PrPrinterSettingsObject), new PropertyMetadata (PrPrinterSettings.DuplexMode.normal, new PropertyChangedCallback (OnPSLandscapeShortSideReverseModeChanged)));
				// Each boxed default must match its registered type exactly: false for Boolean,
				// and the int literals 25 and 0 for Int32; otherwise Register throws and the
				// constructor rethrows below.
				PSEconomizeEnabledProperty = DependencyProperty.Register ("PSEconomizeEnabled", typeof (Boolean), typeof (PrPrinterSettingsObject), new PropertyMetadata (false, new PropertyChangedCallback (OnPSEconomizeEnabledChanged)));
				PSEconomizeRateProperty = DependencyProperty.Register ("PSEconomizeRate", typeof (Int32), typeof (PrPrinterSettingsObject), new PropertyMetadata (25, new PropertyChangedCallback (OnPSEconomizeRateChanged)));
				PSSavingMethodProperty = DependencyProperty.Register ("PSSavingMethod", typeof (Int32), typeof (PrPrinterSettingsObject), new PropertyMetadata (0, new PropertyChangedCallback (OnPSSavingMethodChanged)));
			}
			catch (Exception e) {
				// Rethrown from a static constructor, this surfaces as a
				// TypeInitializationException, and the type cannot be used afterwards.
				throw new Exception( "プリンター設定オブジェクトクラスの初期化に失敗しました。\r\n" + e.Message, e);
			}
		}

		/// <summary>
		/// プロパティ PSPrinterSettings が変化した時の処理
		/// </summary>
		/// <param name="obj">変化した依存関係オブジェクト</param>
		/// <param name="e">発生したイベント状況</param>
		private static void OnPSPrinterSettingsChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Runs only when the stored value actually changes. A null as-cast or any exception
			// from OnPropertyChanged is swallowed, and no notification goes out.
			try {
				(obj as PrPrinterSettingsObject).OnPropertyChanged ("PSPrinterSettings");
			}
			catch {
			}
		}

		/// <summary>
		/// プリンター設定リストのデータ
		/// </summary>
		public PrPrinterSettings PSPrinterSettings {
			// Example: with PSEconomizeRate at 40 and a stored object whose EconomizeRate was
			// edited directly to 10, this getter returns EconomizeRate 40. Each line below
			// overwrites the object's field from the matching dependency property.
			get {
				// The returned object is the stored instance itself, mutated in place, or a new one
				// while none is stored.
				PrPrinterSettings setting = GetValue (PSPrinterSettingsProperty) as PrPrinterSettings ?? new PrPrinterSettings ();
				setting.PortraitLongSideReverseMode = PSPortraitLongSideReverseMode;
				setting.PortraitShortSideReverseMode = PSPortraitShortSideReverseMode;
				setting.LandscapeLongSideReverseMode = PSLandscapeLongSideReverseMode;
				setting.LandscapeShortSideReverseMode = PSLandscapeShortSideReverseMode;
				setting.EconomizeEnabled = PSEconomizeEnabled;
				setting.EconomizeRate = PSEconomizeRate;
				setting.SavingMethod = PSSavingMethod;

				// A fresh object built while nothing is stored is not saved, so edits made to it
				// are lost unless it is passed back through the setter.
				return setting;
			}
			// value must not be null: the first line reads its fields, so a null throws before
			// anything is stored.
			set {
				// The fields are copied before the object is stored, so each field whose value
				// differs raises its own notification before PSPrinterSettings raises one.
				PSPortraitLongSideReverseMode = value.PortraitLongSideReverseMode;
				PSPortraitShortSideReverseMode = value.PortraitShortSideReverseMode;
				PSLandscapeLongSideReverseMode = value.LandscapeLongSideReverseMode;
				PSLandscapeShortSideReverseMode = value.LandscapeShortSideReverseMode;
				PSEconomizeEnabled = value.EconomizeEnabled;
				PSEconomizeRate = value.EconomizeRate;
				PSSavingMethod = value.SavingMethod;

				// For this reference-typed property WPF compares by reference, so setting back the
				// same instance obtained from the getter raises no PSPrinterSettings callback;
				// only the field callbacks above may fire.
				SetValue (PSPrinterSettingsProperty, value);
			}
		}

		/// <summary>
		/// 縦_長辺綴じ用
		/// </summary>
		private static void OnPSPortraitLongSideReverseModeChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrPrinterSettingsObject).OnPropertyChanged ("PSPortraitLongSideReverseMode");
			}
			catch {
			}
		}
		/// <summary>
		/// 縦_長辺綴じ用の取得設定
		/// </summary>
		public PrPrinterSettings.DuplexMode PSPortraitLongSideReverseMode {
			// The unboxing cast to DuplexMode holds because SetValue rejects values of any other
			// type.
			get { return (PrPrinterSettings.DuplexMode)GetValue (PSPortraitLongSideReverseModeProperty); }
			set { SetValue (PSPortraitLongSideReverseModeProperty, value); }
		}

		/// <summary>
		/// 縦_短辺綴じ用
		/// </summary>
		private static void OnPSPortraitShortSideReverseModeChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Same pattern as the other callbacks, reporting PSPortraitShortSideReverseMode; a
			// failed cast is swallowed.
			try {
				(obj as PrPrinterSettingsObject).OnPropertyChanged ("PSPortraitShortSideReverseMode");
			}
			catch {
			}
		}

		/// <summary>
		/// 縦_短辺綴じ用の取得設定
		/// </summary>
		public PrPrinterSettings.DuplexMode PSPortraitShortSideReverseMode {
			get { return (PrPrinterSettings.DuplexMode)GetValue (PSPortraitShortSideReverseModeProperty); }
			set { SetValue (PSPortraitShortSideReverseModeProperty, value); }
		}

		/// <summary>
		/// 横_長辺綴じ用
		/// </summary>
		private static void OnPSLandscapeLongSideReverseModeChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrPrinterSettingsObject).OnPropertyChanged ("PSLandscapeLongSideReverseMode");
			}
			catch {
			}
		}
		/// <summary>
		/// 横_長辺綴じ用の取得設定
		/// </summary>
		public PrPrinterSettings.DuplexMode PSLandscapeLongSideReverseMode {
			// Read back by the PSPrinterSettings getter into LandscapeLongSideReverseMode.
			get { return (PrPrinterSettings.DuplexMode)GetValue (PSLandscapeLongSideReverseModeProperty); }
			set { SetValue (PSLandscapeLongSideReverseModeProperty, value); }
		}

		/// <summary>
		/// 横_短辺綴じ用
		/// </summary>
		private static void OnPSLandscapeShortSideReverseModeChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrPrinterSettingsObject).OnPropertyChanged ("PSLandscapeShortSideReverseMode");
			}
			catch {
			}
		}
		/// <summary>
		/// 横_短辺綴じ用の取得設定
		/// </summary>
		public PrPrinterSettings.DuplexMode PSLandscapeShortSideReverseMode {
			get { return (PrPrinterSettings.DuplexMode)GetValue (PSLandscapeShortSideReverseModeProperty); }
			set { SetValue (PSLandscapeShortSideReverseModeProperty, value); }
		}

		/// <summary>
		/// 用紙に合わせて印刷するかどうか
		/// </summary>
		private static void OnPSEconomizeEnabledChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Raised only when the flag actually flips between true and false.
			try {
				(obj as PrPrinterSettingsObject).OnPropertyChanged ("PSEconomizeEnabled");
			}
			catch {
			}
		}
		/// <summary>
		/// 用紙に合わせて印刷するかどうかの取得設定
		/// </summary>
		public bool PSEconomizeEnabled {
			get { return (bool)GetValue (PSEconomizeEnabledProperty); }
			set { SetValue (PSEconomizeEnabledProperty, value); }
		}

		/// <summary>
		/// 用紙に合わせて印刷する大きさの縮小率
		/// </summary>
		private static void OnPSEconomizeRateChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrPrinterSettingsObject).OnPropertyChanged ("PSEconomizeRate");
			}
			catch {
			}
		}
		/// <summary>
		/// 用紙に合わせて印刷する大きさの縮小率の取得設定
		/// </summary>
		public int PSEconomizeRate {
			// No range is enforced here; whatever int is stored is copied unchanged into
			// EconomizeRate by the composite getter.
			get { return (int)GetValue (PSEconomizeRateProperty); }
			set { SetValue (PSEconomizeRateProperty, value); }
		}

		/// <summary>
		/// 印刷サイズ拡大・縮小方法について
		/// </summary>
		private static void OnPSSavingMethodChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			try {
				(obj as PrPrinterSettingsObject).OnPropertyChanged ("PSSavingMethod");
			}
			catch {
			}
		}

		/// <summary>
		/// 印刷サイズ拡大・縮小方法について の取得設定
		/// </summary>
		public int PSSavingMethod {
			// Copied into SavingMethod by the composite getter; the 0 default applies until a
			// value is set.
			get { return (int)GetValue (PSSavingMethodProperty); }
			set { SetValue (PSSavingMethodProperty, value); }
		}
	}
}
