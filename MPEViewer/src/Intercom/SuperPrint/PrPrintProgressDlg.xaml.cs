/*
 * Progress window that ignores close requests until WindowClose is called, shows its message in a
 * hosted Windows Forms Label, and exposes the progress bar and the overwrite-all button.
 * ShowDialogExport turns the already visible window into an overwrite prompt: it shows a button
 * panel and runs a nested dispatcher frame until btnExportOperation_Click records the operation
 * taken from the button's Tag and ends the frame. Then the panel is hidden and the previous
 * message comes back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// PrPrintProgressDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class PrPrintProgressDlg : System.Windows.Window
    {
        /// <summary>
        /// _type is only stored in ProgressTyle; _strMsg replaces the default message and is
        /// written to the label in Window_Loaded.
        /// </summary>
        public PrPrintProgressDlg(ePrProgressDlgType _type, string _strMsg)
        {
            InitializeComponent();
            this.Title = "Print Expert - 印刷中";
            m_strMsg = _strMsg;
            this.ProgressTyle = _type;
        }

        /// <summary>
        /// While true, Window_Closing cancels every close, including one made with the title-bar
        /// button; only WindowClose clears it.
        /// </summary>
        private bool m_bolCloseCancel = true;
        /// <summary>
        /// Always overwritten by the constructor argument, even when that argument is null.
        /// </summary>
        private string m_strMsg = "しばらくお待ちください。";

        public void WindowClose()
        {
            m_bolCloseCancel = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the host's child is not a Label, the message is not shown and nothing
                // fails.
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
            // Returns null when the host's child is not a Label; the setter then does nothing.
            get
            {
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

        /// <summary>
        /// 表示メッセージ（Message と同じ）
        /// </summary>
        public string Text
        {
            get { return this.Message; }
            set { this.Message = value; }
        }

        /// <summary>
        /// 進捗バーの最大値
        /// </summary>
        public int ProgressBarMaximum
        {
            // The double values are cast to int, which truncates; for example 2.7 reads back as 2.
            get { return (int)pgbProgress.Maximum; }
            set { pgbProgress.Maximum = value; }
        }

        /// <summary>
        /// 進捗バーの値
        /// </summary>
        public int ProgressBarValue
        {
            get { return (int)pgbProgress.Value; }
            set { pgbProgress.Value = value; }
        }

        /// <summary>
        /// ［全て上書き］ボタンを使用可能にするか
        /// </summary>
        public bool IsEnabledOverWriteAllBut
        {
            get { return btnOverWriteAll.IsEnabled; }
            set { btnOverWriteAll.IsEnabled = value; }
        }

        /// <summary>
        /// 上書き確認で選ばれた操作
        /// </summary>
        public ePrExportOperationType ExOperateType { get; private set; }

        /// <summary>
        /// 上書き確認の応答待ち
        /// </summary>
        private DispatcherFrame m_frmExport = null;

        /// <summary>
        /// 上書き確認（上書き、全て上書き、スキップ、キャンセル）を表示して、選ばれるまで待つ。
        /// ダイアログは表示済みなので、ShowDialog は使わずにボタンの押下を待つ。
        /// </summary>
        /// <param name="_strMsg">確認メッセージ</param>
        /// <returns>キャンセルの場合は ePDRRS.Cancel</returns>
        public ePDRRS ShowDialogExport(string _strMsg)
        {
            // ExOperateType starts as Cancel, so the result is Cancel unless a button press sets
            // another operation; all other operations map to OK, and callers read ExOperateType to
            // tell them apart.
            string strBeforeMsg = this.Message;
            this.Message = _strMsg;
            this.ExOperateType = ePrExportOperationType.Cancel;
            pnlExport.Visibility = Visibility.Visible;

            m_frmExport = new DispatcherFrame();
            // PushFrame blocks this call but keeps processing messages, so the buttons stay
            // clickable; it returns when a click sets Continue to false.
            Dispatcher.PushFrame(m_frmExport);
            // Cleared so that a click after the prompt has ended finds no frame to stop.
            m_frmExport = null;

            pnlExport.Visibility = Visibility.Collapsed;
            this.Message = strBeforeMsg;
            return (this.ExOperateType == ePrExportOperationType.Cancel) ? ePDRRS.Cancel : ePDRRS.OK;
        }

        /// <summary>
        /// 上書き確認のボタンの押下
        /// </summary>
        private void btnExportOperation_Click(object sender, RoutedEventArgs e)
        {
            // Each export button's Tag must hold an ePrExportOperationType value, or the cast
            // throws.
            this.ExOperateType = (ePrExportOperationType)((System.Windows.Controls.Button)sender).Tag;
            if (m_frmExport != null)
            {
                m_frmExport.Continue = false;
            }
        }
    }
}
