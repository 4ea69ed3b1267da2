using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// PrPrintProgressDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class PrPrintProgressDlg : System.Windows.Window
    {
        public PrPrintProgressDlg(ePrProgressDlgType _type, string _strMsg)
        {
            InitializeComponent();
            this.Title = "Print Expert - 印刷中";
            m_strMsg = _strMsg;
            this.ProgressTyle = _type;
        }

        /// <summary>
        /// Closing is refused until WindowClose clears this flag, so the user cannot dismiss the
        /// progress dialog.
        /// </summary>
        private bool m_bolCloseCancel = true;
        private string m_strMsg = "しばらくお待ちください。";

        public void WindowClose()
        {
            m_bolCloseCancel = false;
            this.Close();
        }

        /// <summary>
        /// The message is applied on Load because the hosted Windows Forms label may not be ready
        /// when the constructor runs.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.Label label = host.Child as System.Windows.Forms.Label;
                if (label != null)
                {
                    label.Text = m_strMsg;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// キャンセルボタン押された時
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                e.Cancel = m_bolCloseCancel;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 表示メッセージ
        /// </summary>
        public string Message
        {
            get
            {
                // Returns null when the host child is not a Windows Forms label; setting the
                // property then has no effect.
                System.Windows.Forms.Label label = host.Child as System.Windows.Forms.Label;
                if (label != null)
                {
                    return label.Text;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                System.Windows.Forms.Label label = host.Child as System.Windows.Forms.Label;
                if (label != null)
                {
                    label.Text = value;
                }
            }
        }

        public ePrProgressDlgType ProgressTyle { get; set; }
    }
}
