/*
 * Mirrors a PrUserSettings record as twelve bindable WPF dependency properties. They cover EMF
 * deletion, preview auto-close, the last saved folder, the printer name, layout, border and zoom
 * modes, preview resolution and several flags. The UserSettings property links the two: its setter
 * copies a record's fields into the dependency properties and then stores the record. Its getter
 * copies the current dependency-property values back into the stored record before returning it.
 * The first seven mirrored properties have change callbacks that report their names through the
 * base class's OnPropertyChanged, and the last five are registered without a callback.
 */
namespace Intercom.SuperPrint
{
    using System.Windows;

    public class PrUserSettingsObject : PrDependencyObject
    {
        /// <summary>
        /// UserSettingsProperty holds the record itself, and the rest hold its individual fields.
        /// All are assigned only in the static constructor.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UserSettingsProperty;
        public static readonly System.Windows.DependencyProperty IsDeleteEmfFileProperty;
        public static readonly System.Windows.DependencyProperty AutoClosePreviewFlagProperty;
        public static readonly System.Windows.DependencyProperty LastSavedFolderProperty;
        public static readonly System.Windows.DependencyProperty PrinterNameProperty;
        public static readonly System.Windows.DependencyProperty LayoutCountProperty;
        public static readonly System.Windows.DependencyProperty IsAlloc4HorizontalProperty;
        public static readonly System.Windows.DependencyProperty BorderLineModeProperty;
        public static readonly System.Windows.DependencyProperty ZoomModeProperty;
        public static readonly System.Windows.DependencyProperty PreviewResolutionProperty;
        public static readonly System.Windows.DependencyProperty IsReflectSavingRate2PreviewProperty;
        public static readonly System.Windows.DependencyProperty IsAutoChangeDisablePrintedPageProperty;
        public static readonly System.Windows.DependencyProperty CollateProperty;

        /// <summary>
        /// Runs once per type. A failure is wrapped with a Japanese message and inner exception,
        /// and it reaches callers as a TypeInitializationException.
        /// </summary>
        static PrUserSettingsObject()
        {
            try
            {
                // The default is null and the constructor does not set it, so UserSettings must be
                // assigned before its getter is read.
                UserSettingsProperty = System.Windows.DependencyProperty.Register("UserSettings", typeof(PrUserSettings), typeof(PrUserSettingsObject),
                    new PropertyMetadata(null, OnUserSettingsChanged));

                // IsDeleteEmfFile starts true and AutoClosePreviewFlag starts false until a record
                // is assigned.
                IsDeleteEmfFileProperty = System.Windows.DependencyProperty.Register("IsDeleteEmfFile", typeof(bool), typeof(PrUserSettingsObject),
                    new PropertyMetadata(true, OnIsDeleteEmfFileChanged));

                AutoClosePreviewFlagProperty = System.Windows.DependencyProperty.Register("AutoClosePreviewFlag", typeof(bool), typeof(PrUserSettingsObject),
                    new PropertyMetadata(false, OnAutoClosePreviewFlagChanged));

                // String defaults are empty strings rather than null.
                LastSavedFolderProperty = System.Windows.DependencyProperty.Register("LastSavedFolder", typeof(string), typeof(PrUserSettingsObject),
                    new PropertyMetadata(string.Empty, OnLastSavedFolderChanged));

                PrinterNameProperty = System.Windows.DependencyProperty.Register("PrinterName", typeof(string), typeof(PrUserSettingsObject),
                    new PropertyMetadata(string.Empty, OnPrinterNameChanged));

                // LayoutCount defaults to 1. No range is enforced, so any int, 0 and negatives
                // included, is stored as given.
                LayoutCountProperty = System.Windows.DependencyProperty.Register("LayoutCount", typeof(int), typeof(PrUserSettingsObject),
                    new PropertyMetadata(1, OnLayoutCountChanged));

                IsAlloc4HorizontalProperty = System.Windows.DependencyProperty.Register("IsAlloc4Horizontal", typeof(bool), typeof(PrUserSettingsObject),
                    new PropertyMetadata(false, OnIsAlloc4Horizontal));

                // BorderLineMode and ZoomMode are plain ints that default to 0, and this class
                // defines no meaning for their values.
                BorderLineModeProperty = System.Windows.DependencyProperty.Register("BorderLineMode", typeof(int), typeof(PrUserSettingsObject),
                    new PropertyMetadata(0, OnBorderLineModeChanged));

                // No callback here: ZoomMode and the four properties below change without any
                // OnPropertyChanged call from this class.
                ZoomModeProperty = System.Windows.DependencyProperty.Register("ZoomMode", typeof(int), typeof(PrUserSettingsObject),
                    new PropertyMetadata(0));

                // The default is written as 1.0f because WPF requires it to be a float exactly. A
                // double 1.0 would make Register throw ArgumentException.
                PreviewResolutionProperty = System.Windows.DependencyProperty.Register("PreviewResolution", typeof(float), typeof(PrUserSettingsObject),
                    new PropertyMetadata(1.0f));

                IsReflectSavingRate2PreviewProperty = System.Windows.DependencyProperty.Register("IsReflectSavingRate2Preview", typeof(bool), typeof(PrUserSettingsObject),
                    new PropertyMetadata(true));

                IsAutoChangeDisablePrintedPageProperty = System.Windows.DependencyProperty.Register("IsAutoChangeDisablePrintedPage", typeof(bool), typeof(PrUserSettingsObject),
                    new PropertyMetadata(false));

                CollateProperty = System.Windows.DependencyProperty.Register("Collate", typeof(bool), typeof(PrUserSettingsObject),
                    new PropertyMetadata(false));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    "ユーザー設定オブジェクトクラスの初期化に失敗しました。\r\n" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Leaves UserSettings null.
        /// </summary>
        public PrUserSettingsObject()
            : base()
        {
        }


        /// <summary>
        /// A failed as-cast gives null. The NullReferenceException is swallowed, as is anything
        /// OnPropertyChanged throws, and all callbacks in this class share this pattern.
        /// </summary>
        private static void OnUserSettingsChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrUserSettingsObject).OnPropertyChanged("UserSettings");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// UserSettings プロパティ
        /// </summary>
        public PrUserSettings UserSettings
        {
            get {
                // Throws NullReferenceException if no record was ever assigned, because result is
                // then null.
                PrUserSettings result = this.GetValue(UserSettingsProperty) as PrUserSettings;
                // Overwrites the stored record's fields in place. Example: after a bound control
                // sets LayoutCount to 4, reading UserSettings returns the same object with
                // LayoutCount 4. No UserSettings notification is raised for that change.
                result.IsDeleteEmfFile = IsDeleteEmfFile;
                result.AutoClosePreviewFlag = AutoClosePreviewFlag;
                result.LastSavedFolder = LastSavedFolder;
                result.PrinterName = PrinterName;
                result.LayoutCount = LayoutCount;
                result.IsAlloc4Horizontal = IsAlloc4Horizontal;
                result.BorderLineMode = BorderLineMode;
                result.ZoomMode = ZoomMode;
                result.PreviewResolution = PreviewResolution;
                result.IsReflectSavingRate2Preview = IsReflectSavingRate2Preview;
                result.IsAutoChangeDisablePrintedPage = IsAutoChangeDisablePrintedPage;
                result.Collate = Collate;
                result.LastSavedFolder = LastSavedFolder;
                result.ZoomMode = ZoomMode;

                // Returns the stored reference, not a copy.
                return result;
            }
            set
            {
                // A null value throws here before anything changes. Fields are copied before
                // SetValue, so the per-field notifications are raised before the UserSettings one.
                IsDeleteEmfFile = value.IsDeleteEmfFile;
                AutoClosePreviewFlag = value.AutoClosePreviewFlag;
                LastSavedFolder = value.LastSavedFolder;
                PrinterName = value.PrinterName;
                LayoutCount = value.LayoutCount;
                IsAlloc4Horizontal = value.IsAlloc4Horizontal;
                BorderLineMode = value.BorderLineMode;
                ZoomMode = value.ZoomMode;
                PreviewResolution = value.PreviewResolution;
                IsReflectSavingRate2Preview = value.IsReflectSavingRate2Preview;
                IsAutoChangeDisablePrintedPage = value.IsAutoChangeDisablePrintedPage;
                Collate = value.Collate;
                LastSavedFolder = value.LastSavedFolder;
                ZoomMode = value.ZoomMode;

                // If value is the reference already stored, WPF sees no change and
                // OnUserSettingsChanged is not called. Fields that differed have already raised
                // their own notifications above.
                SetValue(UserSettingsProperty, value);
            }
        }



        private static void OnIsDeleteEmfFileChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrUserSettingsObject).OnPropertyChanged("IsDeleteEmfFile");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// IsDeleteEmfFile プロパティ
        /// </summary>
        public bool IsDeleteEmfFile
        {
            get { return (bool)this.GetValue(IsDeleteEmfFileProperty); }
            // Fires OnIsDeleteEmfFileChanged only when the value actually changes.
            set { this.SetValue(IsDeleteEmfFileProperty, value); }
        }

        private static void OnAutoClosePreviewFlagChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrUserSettingsObject).OnPropertyChanged("AutoClosePreviewFlag");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// AutoClosePreviewFlag プロパティ
        /// </summary>
        public bool AutoClosePreviewFlag
        {
            get { return (bool)this.GetValue(AutoClosePreviewFlagProperty); }
            set { this.SetValue(AutoClosePreviewFlagProperty, value); }
        }

        private static void OnLastSavedFolderChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrUserSettingsObject).OnPropertyChanged("LastSavedFolder");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// LastSavedFolder プロパティ
        /// </summary>
        public string LastSavedFolder
        {
            get { return this.GetValue(LastSavedFolderProperty) as string; }
            // Null is accepted here even though the default is the empty string.
            set { this.SetValue(LastSavedFolderProperty, value); }
        }

        private static void OnPrinterNameChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrUserSettingsObject).OnPropertyChanged("PrinterName");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// PrinterName プロパティ
        /// </summary>
        public string PrinterName
        {
            get { return this.GetValue(PrinterNameProperty) as string; }
            set { this.SetValue(PrinterNameProperty, value); }
        }

        private static void OnLayoutCountChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrUserSettingsObject).OnPropertyChanged("LayoutCount");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// LayoutCount プロパティ
        /// </summary>
        public int LayoutCount
        {
            get { return (int)this.GetValue(LayoutCountProperty); }
            // Copied into the record's LayoutCount on the next UserSettings read.
            set { this.SetValue(LayoutCountProperty, value); }
        }

        /// <summary>
        /// Change callback for IsAlloc4Horizontal, which the static constructor registers with that
        /// property.
        /// </summary>
        private static void OnIsAlloc4Horizontal(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrUserSettingsObject).OnPropertyChanged("IsAlloc4Horizontal");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// IsAlloc4Horizontal プロパティ
        /// </summary>
        public bool IsAlloc4Horizontal
        {
            get { return (bool)this.GetValue(IsAlloc4HorizontalProperty); }
            set { this.SetValue(IsAlloc4HorizontalProperty,value); }
        }

        private static void OnBorderLineModeChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrUserSettingsObject).OnPropertyChanged("BorderLineMode");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// BorderLineMode プロパティ
        /// </summary>
        public int BorderLineMode
        {
            get { return (int)this.GetValue(BorderLineModeProperty); }
            // Stored unchecked and copied to and from the record's BorderLineMode by UserSettings.
            set { this.SetValue(BorderLineModeProperty, value); }
        }
        
        /// <summary>
        /// ZoomMode プロパティ
        /// </summary>
        public int ZoomMode
        {
            get { return (int)this.GetValue(ZoomModeProperty); }
            // Stored unchecked and copied to and from the record's ZoomMode by UserSettings.
            set { this.SetValue(ZoomModeProperty, value); }
        }

        public float PreviewResolution
        {
            get { return (float)this.GetValue(PreviewResolutionProperty); }
            // This setter passes a float, which matches the registered type. Calling SetValue
            // directly with a double would throw ArgumentException.
            set { this.SetValue(PreviewResolutionProperty, value); }
        }

        public bool IsReflectSavingRate2Preview
        {
            get { return (bool)this.GetValue(IsReflectSavingRate2PreviewProperty); }
            // Defaults to true and is copied to and from the record like the other fields.
            set { this.SetValue(IsReflectSavingRate2PreviewProperty, value); }
        }

        public bool IsAutoChangeDisablePrintedPage
        {
            get { return (bool)this.GetValue(IsAutoChangeDisablePrintedPageProperty); }
            // Defaults to false and changes silently as far as this class is concerned.
            set { this.SetValue(IsAutoChangeDisablePrintedPageProperty, value); }
        }

        public bool Collate
        {
            get { return (bool)this.GetValue(CollateProperty); }
            // Defaults to false and is copied back to the record's Collate on each UserSettings
            // read.
            set { this.SetValue(CollateProperty, value); }
        }
    }//End Class
}//End Namespace
