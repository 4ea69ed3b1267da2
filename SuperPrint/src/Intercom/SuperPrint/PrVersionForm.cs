using System;
using System.Text;
using System.Windows.Forms;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// Print Expert バージョン情報フォーム
    /// </summary>
    public partial class PrVersionForm : Form
    {
        /// <summary>ダブル起動防止 Mutex</summary>
        private System.Threading.Mutex m_runningMutex = null;

        /// <summary>キーの状態を取得する</summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetKeyState")]
        private static extern int GetKeyState(int nVirtKey);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PrVersionForm()
        {
            // InitializeComponent runs before the mutex check, so a second instance still builds
            // its controls before the constructor throws; callers must catch that exception to
            // learn that a dialog is already open.
            InitializeComponent();

            if (!mf_CanExecute()) {
                throw new Exception("既に起動しています。");
            }
        }

        /// <summary>
        /// Load処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrVersionForm_Load(object sender, EventArgs e)
        {
            try
            {
                this.Text = "Print Expert - バージョン情報";

                label1.Text = "Print Expert";

                System.Diagnostics.FileVersionInfo ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                labelVersion.Text = "Version " + ver.ProductVersion;
                labelCopyright.Text = "Copyright (c) 2015 Intercom, Inc. All rights reserved.\r\nCopyright (c) 2015 MELVOFEN, Inc. All rights reserved.";

                StringBuilder sb = new StringBuilder();

                string sUserName = Common.GetRegisterUserName();
                string sSerial = Common.GetExpiryCountOrRegKey();
                string sRegisteredDesc = Common.GetRegistrationDesc();

                // The user line is left out when the name equals either of these two literal
                // values.
                if (sUserName != "-"
                    && sUserName != "MN00-abcd") {
                    sb.AppendLine(sRegisteredDesc + sUserName);
                }

                // In trial mode the value is shown on its own, without the serial-number prefix.
                if (Common.IsTrialMode()) {
                    sb.AppendLine(sSerial);
                } else {
                    sb.AppendLine("シリアル番号：" + sSerial);
                }

                this.lblSerial.Text = sb.ToString();

                // AutoSizeにする
                try
                {
                    // A control fits only when both its horizontal and vertical extents lie inside
                    // the client rectangle. For example, one at Left 101 with Width 350 ends at
                    // 451, past the 441-pixel client width, so the form switches to AutoSize and
                    // the loop stops at that first control.
                    foreach (Control control in this.Controls)
                    {
                        //コントロールがクライアント領域に収まっているか調べる
                        if (control.Left >= this.ClientRectangle.Left && this.ClientRectangle.Right >= control.Left + control.Width)
                        {
                            if (control.Top >= this.ClientRectangle.Top && this.ClientRectangle.Bottom >= control.Top + control.Height)
                            {
                                continue;
                            }
                        }

                        this.AutoSize = true;
                        break;
                    }
                }
                catch
                {
                    // 失敗しても何もしない
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged with an "e " prefix, reported in a
                // stop-icon message box, and closes the dialog.
                string errmsg =
                    "バージョン情報の取得中に致命的なエラーを検出しました。" + "\r\n"
                    + ex.Message;

                PrCommon.EventLog_OutputLogMessage("e " + errmsg);

                System.Windows.Forms.MessageBox.Show(
                    errmsg, "Print Expert - バージョン情報"
                    , System.Windows.Forms.MessageBoxButtons.OK
                    , System.Windows.Forms.MessageBoxIcon.Stop);
                this.Close();
            }
        }

        /// <summary>[閉じる]ボタンのClick処理</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Trial mode skips the clear prompt and only closes. Otherwise GetKeyState sets the
            // high bit 0x8000 while a key is down, and ANDing the three results keeps that bit
            // only when all three keys are held at the moment of the click.
            if (Common.IsTrialMode()) {
            } else {
                // 左Shift + 左Ctrl + 左Alt の押下状態を取得する
                bool blKeyDown = ((0x8000 == (0x8000 & (GetKeyState(0xA0) & GetKeyState(0xA2) & GetKeyState(0xA4)))));
                if (blKeyDown) {
                    if (DialogResult.OK == MessageBox.Show(this,
                          "シリアル登録をクリアしますか？"
                        , this.ProductName
                        , MessageBoxButtons.OKCancel)) {
                        // Registration data is cleared only after the user confirms with OK; the
                        // dialog closes in either case.
                        Common.ClearRegistrationInfo();
                    }
                }
            }
            this.Close();
        }

        /// <summary>
        /// Mutexをロックし、ロックしたかどうかを返す
        /// CloseにてUnLockする
        /// </summary>
        /// <returns></returns>
        private bool mf_CanExecute()
        {
            // The mutex is created unowned, and createdNew reports whether this name already
            // existed. Only a freshly created mutex is then waited on, with a zero timeout so the
            // check never blocks. On failure the handle is closed and the field is nulled, leaving
            // FormClosed nothing to close.
            string mutexName = "JUSTPrintOptimizerVersionForm_Mutex";
            bool bInitflag = true;
            // 名前を付けてミューテックスを作成
            this.m_runningMutex = new System.Threading.Mutex(false, mutexName, out bInitflag);

            bool runnflag = false;
            if (!bInitflag)
            {
                // すでに起動中
                runnflag = false;
            }
            else
            {
                // 起動していない場合はミューテックスをロック
                runnflag = m_runningMutex.WaitOne(0, false);
            }

            if (!runnflag)
            {
                // ミューテックスをロックできなかった場合はクローズ
                m_runningMutex.Close();
                m_runningMutex = null;
            }

            return runnflag;
        }

        /// <summary>FormClosedイベント</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrVersionForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the handle here pairs with the wait done in the constructor, and nulling the
            // field stops a repeated FormClosed from closing it twice.
            if (m_runningMutex != null)
            {
                // ミューテックスのロックを開放
                m_runningMutex.Close();
                m_runningMutex = null;
            }
        }
    }
}
