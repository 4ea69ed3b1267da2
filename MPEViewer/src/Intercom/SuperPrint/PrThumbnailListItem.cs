/*
 * Describes one thumbnail in a page list: its display width and height, the rendered bitmap, and
 * the PrPrintControlEmfFileForWindow whose page it shows. These four are bindable dependency
 * properties, and their change callbacks report the property name through the base class's
 * OnPropertyChanged. IsPrint has no storage of its own and reads through EmfFile, so it depends on
 * EmfFile having been set.
 */
namespace Intercom.SuperPrint
{
    using System.Windows;

    public class PrThumbnailListItem : PrDependencyObject
    {
        public static readonly System.Windows.DependencyProperty ThumbnailWidthProperty;
        public static readonly System.Windows.DependencyProperty ThumbnailHeightProperty;
        public static readonly System.Windows.DependencyProperty EmfFileProperty;
        public static readonly System.Windows.DependencyProperty ThumbnailImageProperty;

        /// <summary>
        /// Runs once per type. Registration failures are rethrown wrapped with a Japanese message
        /// and with the original as inner exception.
        /// </summary>
        static PrThumbnailListItem()
        {
            try
            {
                // Defaults are written as 0.0d because WPF requires the default to match the
                // property type exactly. An int 0 would make Register throw ArgumentException,
                // which the catch below would wrap.
                ThumbnailWidthProperty = System.Windows.DependencyProperty.Register("ThumbnailWidth", typeof(double), typeof(PrThumbnailListItem),
                    new PropertyMetadata(0.0d, OnThumbnailWidthChanged));

                ThumbnailHeightProperty = System.Windows.DependencyProperty.Register("ThumbnailHeight", typeof(double), typeof(PrThumbnailListItem),
                    new PropertyMetadata(0.0d, OnThumbnailHeightChanged));

                // Holds a reference to the wrapper object. Edits to that object's own properties
                // do not raise EmfFile's callback; only assigning a different object does.
                EmfFileProperty = System.Windows.DependencyProperty.Register("EmfFile", typeof(PrPrintControlEmfFileForWindow), typeof(PrThumbnailListItem),
                    new PropertyMetadata(null, OnEmfFileChanged));

                // BitmapSource that stays null until code supplies a rendered image.
                ThumbnailImageProperty = System.Windows.DependencyProperty.Register("ThumbnailImage", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(PrThumbnailListItem),
                    new PropertyMetadata(null, OnThumbnailImageChanged));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    "サムネイルリスト情報クラスの初期化に失敗しました。\r\n" + ex.Message, ex);
            }
        }

        public PrThumbnailListItem()
            : base()
        {
        }


        /// <summary>
        /// A failed cast gives null. The NullReferenceException, like any exception from
        /// OnPropertyChanged, is swallowed, and every callback here works the same way.
        /// </summary>
        private static void OnThumbnailWidthChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrThumbnailListItem).OnPropertyChanged("ThumbnailWidth");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// ThumbnailWidth プロパティ
        /// </summary>
        public double ThumbnailWidth
        {
            get { return (double)this.GetValue(ThumbnailWidthProperty); }
            set { this.SetValue(ThumbnailWidthProperty, value); }
        }

        private static void OnThumbnailHeightChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrThumbnailListItem).OnPropertyChanged("ThumbnailHeight");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// ThumbnailHeight プロパティ
        /// </summary>
        public double ThumbnailHeight
        {
            get { return (double)this.GetValue(ThumbnailHeightProperty); }
            set { this.SetValue(ThumbnailHeightProperty, value); }
        }

        private static void OnEmfFileChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrThumbnailListItem).OnPropertyChanged("EmfFile");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// EmfFile プロパティ
        /// </summary>
        public PrPrintControlEmfFileForWindow EmfFile
        {
            get { return this.GetValue(PrThumbnailListItem.EmfFileProperty) as PrPrintControlEmfFileForWindow; }
            set { this.SetValue(PrThumbnailListItem.EmfFileProperty, value); }
        }



        private static void OnThumbnailImageChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrThumbnailListItem).OnPropertyChanged("ThumbnailImage");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// ThumbnailImage プロパティ
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource ThumbnailImage
        {
            get { return this.GetValue(ThumbnailImageProperty) as System.Windows.Media.Imaging.BitmapSource; }
            set { this.SetValue(ThumbnailImageProperty, value); }
        }

        /// <summary>
        /// 印刷対象かどうか（EmfFile.IsPrint）
        /// </summary>
        public bool IsPrint
        {
            // Throws NullReferenceException while EmfFile is still null, which is its default.
            // This item raises no IsPrint notification of its own, because no dependency property
            // backs it.
            get { return this.EmfFile.IsPrint; }
        }
    }
}
