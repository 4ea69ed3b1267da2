/*
 * Holds one printer entry for a list as bindable WPF dependency properties: an icon brush, a name,
 * and flags for IS3 applicability, selection, network location and highlighting. Each property is
 * a plain GetValue/SetValue wrapper. Its registered change callback passes the property name to
 * the base class's OnPropertyChanged, so each edit is reported by name. Items carry no logic of
 * their own, and the code that fills the list decides every value.
 */
namespace Intercom.SuperPrint
{
    using System.Windows;

    public class PrPrinterListItem : PrDependencyObject
    {
        /// <summary>
        /// These static identifiers are used by GetValue, SetValue and bindings, and they are
        /// assigned only in the static constructor.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PrinterIconProperty;
        public static readonly System.Windows.DependencyProperty PrinterPrinterNameProperty;
        public static readonly System.Windows.DependencyProperty IsIS3ApplicableProperty;
        public static readonly System.Windows.DependencyProperty IsPrinterSelectedProperty;
        public static readonly System.Windows.DependencyProperty IsNetworkPrinterProperty;
        public static readonly System.Windows.DependencyProperty IsPrinterHighLightedProperty;

        /// <summary>
        /// Runs once before first use of the type. A registration failure is rethrown with a
        /// Japanese message prefix and the original as inner exception, and it reaches callers as a
        /// TypeInitializationException.
        /// </summary>
        static PrPrinterListItem()
        {
            try
            {
                // Typed as Brush, so any Brush can serve as the icon, and it is null by default.
                PrinterIconProperty = System.Windows.DependencyProperty.Register("PrinterIcon", typeof(System.Windows.Media.Brush), typeof(PrPrinterListItem),
                    new PropertyMetadata(null, OnPrinterIconChanged));

                // Defaults to the empty string, so an unset name reads as "" rather than null.
                PrinterPrinterNameProperty = System.Windows.DependencyProperty.Register("PrinterPrinterName", typeof(string), typeof(PrPrinterListItem),
                    new PropertyMetadata(string.Empty, OnPrinterPrinterNameChanged));

                IsIS3ApplicableProperty = System.Windows.DependencyProperty.Register("IsIS3Applicable", typeof(bool), typeof(PrPrinterListItem),
                    new PropertyMetadata(false, OnIsIS3ApplicableChanged));

                // IsPrinterSelected is the only flag that defaults to true: a new item counts as
                // selected until code clears it. The other flags start false.
                IsPrinterSelectedProperty = System.Windows.DependencyProperty.Register("IsPrinterSelected", typeof(bool), typeof(PrPrinterListItem),
                    new PropertyMetadata(true, OnIsPrinterSelectedChanged));

                IsNetworkPrinterProperty = System.Windows.DependencyProperty.Register("IsNetworkPrinter", typeof(bool), typeof(PrPrinterListItem),
                    new PropertyMetadata(false, OnIsNetworkPrinterChanged));

                IsPrinterHighLightedProperty = System.Windows.DependencyProperty.Register("IsPrinterHighLighted", typeof(bool), typeof(PrPrinterListItem),
                    new PropertyMetadata(false, OnIsPrinterHighLightedChanged));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    "プリンターリストアイテムクラスの初期化に失敗しました。\r\n" + ex.Message, ex);
            }
        }


        /// <summary>
        /// Adds nothing, so every property starts at its registered default.
        /// </summary>
        public PrPrinterListItem() : base()
        {
        }

        /// <summary>
        /// A failed as-cast gives null. The resulting NullReferenceException is swallowed, like
        /// anything OnPropertyChanged throws, and every callback in this class works this way.
        /// </summary>
        private static void OnPrinterIconChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrinterListItem).OnPropertyChanged("PrinterIcon");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// PrinterIcon プロパティ
        /// </summary>
        public System.Windows.Media.Brush PrinterIcon
        {
            get { return this.GetValue(PrinterIconProperty) as System.Windows.Media.Brush; }
            // Setting the same brush reference again does not invoke the callback, because WPF
            // only reports values that differ.
            set { this.SetValue(PrinterIconProperty, value); }
        }


        private static void OnPrinterPrinterNameChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrinterListItem).OnPropertyChanged("PrinterPrinterName");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// PrinterPrinterName プロパティ
        /// </summary>
        public string PrinterPrinterName
        {
            // Returns null only if null was set explicitly.
            get { return this.GetValue(PrinterPrinterNameProperty) as string; }
            set { this.SetValue(PrinterPrinterNameProperty, value); }
        }



        private static void OnIsIS3ApplicableChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrinterListItem).OnPropertyChanged("IsIS3Applicable");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// IsIS3Applicable プロパティ
        /// </summary>
        public bool IsIS3Applicable
        {
            get { return (bool)this.GetValue(IsIS3ApplicableProperty); }
            // Stored flag only: this class attaches no behavior to it.
            set { this.SetValue(IsIS3ApplicableProperty, value); }
        }



        private static void OnIsPrinterSelectedChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrinterListItem).OnPropertyChanged("IsPrinterSelected");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// IsPrinterSelected プロパティ
        /// </summary>
        public bool IsPrinterSelected
        {
            get { return (bool)this.GetValue(IsPrinterSelectedProperty); }
            // Clearing this fires OnIsPrinterSelectedChanged only when the stored value actually
            // flips from true.
            set { this.SetValue(IsPrinterSelectedProperty, value); }
        }


        private static void OnIsNetworkPrinterChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrinterListItem).OnPropertyChanged("IsNetworkPrinter");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// IsNetworkPrinter プロパティ
        /// </summary>
        public bool IsNetworkPrinter
        {
            get { return (bool)this.GetValue(IsNetworkPrinterProperty); }
            // Stored flag with no behavior in this class, false until set.
            set { this.SetValue(IsNetworkPrinterProperty, value); }
        }


        private static void OnIsPrinterHighLightedChanged(System.Windows.DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (obj as PrPrinterListItem).OnPropertyChanged("IsPrinterHighLighted");
            }
            catch
            {
                // 処理なし
            }
        }

        /// <summary>
        /// IsPrinterHighLighted プロパティ
        /// </summary>
        public bool IsPrinterHighLighted
        {
            get { return (bool)this.GetValue(IsPrinterHighLightedProperty); }
            // Stored flag with no behavior in this class, false until set.
            set { this.SetValue(IsPrinterHighLightedProperty, value); }
        }
    }
}
