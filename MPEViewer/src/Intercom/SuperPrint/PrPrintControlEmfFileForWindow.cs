/*
 * Wraps a PrPrintControlEmfFile record in WPF dependency properties so that its four fields can be
 * bound and observed one by one: the insert-page flag, the path, the print flag and the angle. The
 * PrintControlEmfFile property links the two. Its setter copies a record's fields into the four
 * dependency properties and then stores the record. Its getter writes the current
 * dependency-property values back into the stored record before returning it. Each dependency
 * property has a static change callback that passes the property's name to the base class's
 * OnPropertyChanged. Edits made through bindings therefore reach the record only when it is next
 * read.
 */
namespace Intercom.SuperPrint
{
    using System.Windows;

    public class PrPrintControlEmfFileForWindow : PrDependencyObject
    {
        public static readonly System.Windows.DependencyProperty PrintControlEmfFileProperty;
        public static readonly System.Windows.DependencyProperty IsInsertPageProperty;
        public static readonly System.Windows.DependencyProperty EmfPathProperty;
        public static readonly System.Windows.DependencyProperty IsPrintProperty;
        public static readonly System.Windows.DependencyProperty AngleProperty;

        /// <summary>
        /// Registers all five dependency properties once per type. Any failure is rethrown with a
        /// Japanese message prefix and the original as inner exception, and it reaches callers as a
        /// TypeInitializationException on first use of the type.
        /// </summary>
        static PrPrintControlEmfFileForWindow()
        {
            try
            {
                // The default is null. The getter would fail on an instance whose record was never
                // set, but both constructors set it.
                PrintControlEmfFileProperty = System.Windows.DependencyProperty.Register("PrintControlEmfFile", typeof(PrPrintControlEmfFile), typeof(PrPrintControlEmfFileForWindow),
                new PropertyMetadata(null, OnPrintControlEmfFileChanged));

                // IsInsertPage and IsPrint default to true and Angle defaults to 0. The
                // constructors replace these defaults right away with the field values of the
                // record they assign.
                IsInsertPageProperty = System.Windows.DependencyProperty.Register("IsInsertPage", typeof(bool), typeof(PrPrintControlEmfFileForWindow),
                    new PropertyMetadata(true, OnIsInsertPageChanged));

                EmfPathProperty = System.Windows.DependencyProperty.Register("EmfPath", typeof(string), typeof(PrPrintControlEmfFileForWindow),
                    new PropertyMetadata(null, OnEmfPathChanged));

                IsPrintProperty = System.Windows.DependencyProperty.Register("IsPrint", typeof(bool), typeof(PrPrintControlEmfFileForWindow),
                    new PropertyMetadata(true, OnIsPrintChanged));

                AngleProperty = System.Windows.DependencyProperty.Register("Angle", typeof(int), typeof(PrPrintControlEmfFileForWindow),
                    new PropertyMetadata(0, OnAngleChanged));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    "EMF ファイル情報クラスの初期化に失敗しました。\r\n" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Assigns a fresh record through the property setter, so the four dependency properties
        /// take that record's field values.
        /// </summary>
        public PrPrintControlEmfFileForWindow() : base()
        {
            this.PrintControlEmfFile = new PrPrintControlEmfFile();
        }

        public PrPrintControlEmfFileForWindow(string _strPath) : base()
        {
            // Works like the parameterless constructor, except that the record's path is preset,
            // so EmfPath starts as _strPath, null included.
            PrintControlEmfFile = new PrPrintControlEmfFile() { path = _strPath };
        }
        /// <summary>
        /// 【ステップ２】 PrintControlEmfFile の値が変更された際に呼ばれるイベント
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnPrintControlEmfFileChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // If obj is not this type, the as-cast gives null. The resulting
            // NullReferenceException is swallowed here, along with anything OnPropertyChanged
            // throws, and every callback below follows the same pattern.
            try
            {
                (obj as PrPrintControlEmfFileForWindow).OnPropertyChanged("PrintControlEmfFile");
            }
            catch
            {
                // 処理なし
            }
        }
        /// <summary>
        /// 【ステップ１】 PrintControlEmfFile の値取得・値設定
        /// </summary>
        public PrPrintControlEmfFile PrintControlEmfFile
        {
            get
            {
                // The stored record is changed in place: its fields are overwritten from the
                // dependency properties, so every holder of that reference sees the latest values.
                // Example: after a binding sets Angle to 90, reading this property returns the
                // same record with angle 90, and no PrintControlEmfFile notification is raised for
                // it.
                PrPrintControlEmfFile result = this.GetValue(PrintControlEmfFileProperty) as PrPrintControlEmfFile;
                result.isInsertPage = IsInsertPage;
                result.path = EmfPath;
                result.isPrint = IsPrint;
                result.angle = Angle;
                return result;
            }//get.E

            set
            {
                // Fields are copied before SetValue, so the per-field notifications fire first. A
                // null value throws here before anything is stored. If value is the reference
                // already stored, WPF sees no change and OnPrintControlEmfFileChanged is not
                // called, though changed fields still notify on their own.
                IsInsertPage = value.isInsertPage;
                EmfPath = value.path;
                IsPrint = value.isPrint;
                Angle = value.angle;

                SetValue(PrintControlEmfFileProperty, value);
            }//set.E
        }//PrintControlEmfFile<E>
        /// <summary>
        /// IsInsertPage の値が変更された際に呼ばれるイベント
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnIsInsertPageChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrintControlEmfFileForWindow).OnPropertyChanged("IsInsertPage");
            }
            catch
            {
                // 処理なし
            }
        }
        /// <summary>
        /// Setting this alone leaves the stored record's isInsertPage untouched until the
        /// PrintControlEmfFile getter runs.
        /// </summary>
        public bool IsInsertPage
        {
            get { return (bool)this.GetValue(IsInsertPageProperty); }
            set { this.SetValue(IsInsertPageProperty, value); }
        }
        /// <summary>
        /// EmfPath の値が変更された際に呼ばれるイベント
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnEmfPathChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrintControlEmfFileForWindow).OnPropertyChanged("EmfPath");
            }
            catch
            {
                // 処理なし
            }
        }

        public string EmfPath
        {
            // Null is allowed and is the registered default.
            get { return this.GetValue(EmfPathProperty) as string; }
            set { this.SetValue(EmfPathProperty, value); }
        }
        /// <summary>
        /// IsPrint の値が変更された際に呼ばれるイベント
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnIsPrintChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrintControlEmfFileForWindow).OnPropertyChanged("IsPrint");
            }
            catch
            {
                // 処理なし
            }
        }

        public bool IsPrint
        {
            get { return (bool)this.GetValue(IsPrintProperty); }
            set { this.SetValue(IsPrintProperty, value); }
        }

        private static void OnAngleChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrintControlEmfFileForWindow).OnPropertyChanged("Angle");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// No range is enforced, so any int is stored as given and copied to the record's angle on
        /// the next read.
        /// </summary>
        public int Angle
        {
            get { return (int)this.GetValue(AngleProperty); }
            set { this.SetValue(AngleProperty, value); }
        }
    }
}
