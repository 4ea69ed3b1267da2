/*
 * Shows how long the trial has left, or that it has ended, and offers licence entry and the
 * purchase page. The message and the OK button's result are set in the Load handler from
 * Common.IsExpired. SetRemainString must therefore be called before the form is shown for its text
 * to reach the label. When the trial has expired, btnOK returns Cancel, and only a licence
 * accepted in frmLicense closes the form with OK.
 */
using System;
using System.Windows.Forms;

namespace ValriLio
{
    /// <summary>
    /// 体験版の残り日数・期限切れの表示フォーム
    /// </summary>
    public partial class frmExpired : Form
    {
        /// <summary>残り日数の表示文字列</summary>
        private string mRemainString = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public frmExpired()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 体験版の残り日数の表示文字列を設定する
        /// </summary>
        public void SetRemainString(string inRemain)
        {
            // The value is only stored here; if it is never set, the not-expired message starts
            // with a bare line break.
            mRemainString = inRemain;
        }

        /// <summary>
        /// Loadイベントハンドラ
        /// </summary>
        private void frmExpired_Load(object sender, EventArgs e)
        {
            // The designer title carries the $(AppName) placeholder, which is filled in here on
            // every load.
            this.Text = this.Text.Replace("$(AppName)", "Print Expert");
            // 期限切れの場合は、製品版へ移行しない限り［OK］で閉じられない
            if (Intercom.SuperPrint.Common.IsExpired())
            {
                this.lblMessage.Text = "Print Expert の体験版の有効期間が終了しました。\r\n引き続きご利用いただくには、製品シリアル番号を入力して製品版へ移行してください。";
                this.btnOK.Text = "終了";
                // btnOK is both AcceptButton and CancelButton, so Enter, Esc and a click all give
                // Cancel once the trial has expired.
                this.btnOK.DialogResult = DialogResult.Cancel;
            }
            else
            {
                this.lblMessage.Text = mRemainString + "\r\n製品版へ移行するには、製品シリアル番号を入力してください。";
                this.btnOK.DialogResult = DialogResult.OK;
            }
        }

        //------------------------------------------------------------------
        /// <summary>製品版へ移行（シリアル番号の認証）</summary>
        private void btnLicense_Click(object sender, EventArgs e)
        {
            using (frmLicense form = new frmLicense())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // Setting DialogResult closes this modal form with OK; if the licence dialog
                    // is cancelled, this form stays open.
                    this.DialogResult = DialogResult.OK;
                }
            }
        }

        //------------------------------------------------------------------
        /// <summary>購入サイトをブラウザーで開く</summary>
        private void btnPurchase_Click(object sender, EventArgs e)
        {
            // The purchase address comes from the per-machine settings rather than from this form.
            Intercom.SuperPrint.Common.OpenURL(Intercom.SuperPrint.Settings.PerMachine.PurchaseURL);
        }
    }
}
