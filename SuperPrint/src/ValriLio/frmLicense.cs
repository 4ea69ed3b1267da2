/*
 * Collects a product serial number in a masked box and registers it. Load puts the product name
 * into the placeholder texts. The authenticate button strips the hyphen, rejects short input, and
 * passes the rest to CheckKey, which tests the fields against fixed rule sets and returns the key
 * in normalized form. A valid key is saved to per-machine settings and then checked with
 * Common.GetRegisteredStatus; the dialog ends with OK only when that status is not reject, warning
 * or nouser. Failures show a message and are counted, and the count decides whether focus returns
 * to the key box.
 */
using System;
using System.Windows.Forms;

namespace ValriLio
{
    public partial class frmLicense : Form
    {
        /// <summary>入力失敗回数</summary>
        private int mFailCount = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public frmLicense()
        {
            InitializeComponent();
        }

        /// <summary>
        /// KeyPressイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textLicenseKey_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Loadイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmLicense_Load(object sender, EventArgs e)
        {
            // Replaces the placeholder in the designer texts with the product name.
            this.textLicenseKey.Height = 36;
            this.label1.Text = this.label1.Text.Replace("$(AppName)", "Print Expert");
            this.Text = this.Text.Replace("$(AppName)", "Print Expert");
        }

        //------------------------------------------------------------------
        private void frmLicense_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        //------------------------------------------------------------------
        /// <summary>登録サイトをブラウザーで開く</summary>
        private void btnRegPage_Click(object sender, EventArgs e)
        {
            // Opens the registration address held in per-machine settings. btnOK_Click also
            // triggers this handler when the status query reports no registered user.
            Intercom.SuperPrint.Common.OpenURL(Intercom.SuperPrint.Settings.PerMachine.RegisterURL);
        }

        //------------------------------------------------------------------
        /// <summary>認証イベントハンドラ</summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Text includes the mask's literal hyphen and spaces for unfilled positions. Removing
            // the hyphen and trimming leaves at most 14 characters, the mask's 8 plus 6.
            string seriId = this.textLicenseKey.Text.Replace("-", "").Trim();
            // The literal "DEFAULT" returns silently, with no message and no failure counted.
            if (seriId.Trim() == "DEFAULT")
            {
                return;
            }
            // CheckKey rewrites its argument by ref, so the normalized key lands in this copy
            // while seriId keeps the raw input.
            string seriIdMax = seriId;

            int ServalLiceLen = 14;
            string buff;

            // 製品シリアル番号の桁数チェック
            if (seriId.Length < ServalLiceLen)
            {
                // Input shorter than 14 characters, such as a half-filled mask, stops here before
                // CheckKey runs.
                buff = string.Format("短い製品シリアル番号が指定されました。\r\n正しい製品シリアル番号は英数字{0}文字です(ハイフンを含む)", ServalLiceLen);
                MessageBox.Show(this, buff, "Print Expert");
                textLicenseKey.Focus();
                return;
            }

            bool nKeyOk = false;
            string nResult = "";
            string regDetail = "";

            nKeyOk = CheckKey(ref seriIdMax);
            if (nKeyOk)
            {
                // The normalized key is written to per-machine settings before the status query,
                // and it stays written even when the query then rejects it.
                Intercom.SuperPrint.Settings.PerMachine.RegistrationNo = seriIdMax;

                // 登録
                nResult = Intercom.SuperPrint.Common.GetRegisteredStatus(out regDetail);
                // Only "reject" and "warning" turn a well-formed key into a failure; any other
                // result, including "nouser", continues below.
                if (nResult == "reject" || nResult == "warning")
                {
                    nKeyOk = false;
                }
            }
            if (nKeyOk)
            {
                // With no user registered, the dialog stays open without a DialogResult, and the
                // registration site is opened through the button's own handler.
                if (nResult == "nouser")
                {
                    // ユーザー登録が無い場合は警告を行い、登録サイトへ誘導する
                    buff = "このシリアル番号でのユーザー登録が行なわれていません。ユーザー登録サイトにアクセスし、この製品のユーザー登録を行なってください。";
                    MessageBox.Show(this, buff, "Print Expert");
                    btnRegPage.PerformClick();
                    return;
                }
                MessageBox.Show(this, "製品シリアル番号を登録しました", this.ProductName);
                // Setting DialogResult closes the modal dialog with OK.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                // regDetail is still empty when CheckKey itself rejected the key, so in that case
                // the detail part of the message is blank.
                buff = string.Format("製品シリアル番号の確認ができませんでした。\r\nご入力の製品シリアル番号に間違いが無いかお確かめください。\r\n\r\n{0}", regDetail);
                MessageBox.Show(this, buff, this.ProductName);

                mFailCount++;
                // Only the first five failures return focus to the key box. Later failures leave
                // focus where it is, but the dialog stays open.
                if (mFailCount <= 5)
                {
                    this.textLicenseKey.Focus();
                }
            }
        }

        /// <summary> キーチェック(Keyは参照呼出し時に整形される(例：Oと0を整形))</summary>
        /// <param name="key">登録キー(マスク付き)</param>
        /// <returns></returns>
        static private bool CheckKey(ref string key)
        {
            // Expects the hyphen-free 14-character key and splits it into a 4-character head
            // (uppercased), a 3-character section, one letter and two 3-character numbers.
            // ValidateNumber maps look-alike letters to digits in the section and number fields.
            // The method returns false, leaving key unchanged, unless one rule set below matches.
            bool blKeyOk = false;

            // キーの桁数のチェック
            if (key.Length != 14)
            {
                return blKeyOk;
            }

            // 各文字列の取得
            string h = key.Substring(0, 4).ToUpper();               // ID(Omit)
            string ir = ValidateNumber(key.Substring(4, 3));        // ID(Reg)
            string a = key.Substring(7, 1);                         // ｱﾙﾌｧﾍﾞｯﾄ
            string na = ValidateNumber(key.Substring(8, 3));        // 暗証番号(Alphabet)
            string nn = ValidateNumber(key.Substring(11, 3));       // 暗証番号(Number)

            // 暗証番号チェックと変換
            int naNum = 0;
            int nnNum = 0;
            // Both number fields must parse and be nonzero; for example "000" parses to 0 and
            // fails, and "0a1" does not parse at all.
            blKeyOk =
                int.TryParse(na, out naNum)
                && int.TryParse(nn, out nnNum)
                && naNum != 0
                && nnNum != 0;

            // Each block below pairs one head with one section value. It requires the letter field
            // to be '0' or an uppercase letter (a lowercase letter for the IXVW heads), plus a
            // divisor for each number; for example "092" parses to 92, which passes a % 23 test
            // but fails a % 16 test. Every head-and-section pair appears only once, so at most one
            // block can match and their order does not change the result.
            if (blKeyOk)
            {
                // アルファベット
                blKeyOk = (h.Equals("PETW") && (ir.Equals("100"))
                    && (a[0] == '0' || ('A' <= a[0] && a[0] <= 'Z'))
                    && (naNum % 23) == 0 && (nnNum % 16) == 0);
                if (blKeyOk)
                {
                    // A digit zero in the letter slot is accepted and rewritten as the letter O,
                    // in line with the form's note that O and 0 are interchangeable.
                    if (a[0] == '0') {
                        a = "O";
                    }
                }

                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("IPYW") && (ir.Equals("501"))
                                && (a[0] == '0' || ('A' <= a[0] && a[0] <= 'Z'))
                                && (naNum % 23) == 0 && (nnNum % 19) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            a = "O";
                        }
                    }
                }

                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("ISYW") && (ir.Equals("501"))
                                && (a[0] == '0' || ('A' <= a[0] && a[0] <= 'Z'))
                                && (naNum % 23) == 0 && (nnNum % 13) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            a = "O";
                        }
                    }
                }

                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("IXNW") && (ir.Equals("601"))
                                && (a[0] == '0' || ('A' <= a[0] && a[0] <= 'Z'))
                                && (naNum % 18) == 0 && (nnNum % 17) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            a = "O";
                        }
                    }
                }

                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("IXVW") && (ir.Equals("601"))
                                && (a[0] == '0' || ('a' <= a[0] && a[0] <= 'z'))
                                && (naNum % 17) == 0 && (nnNum % 16) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            // The lowercase rule sets rewrite a zero as lowercase "o" instead.
                            a = "o";
                        }
                    }
                }

                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("IXNW") && (ir.Equals("602"))
                                && (a[0] == '0' || ('A' <= a[0] && a[0] <= 'Z'))
                                && (naNum % 16) == 0 && (nnNum % 15) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            a = "O";
                        }
                    }
                }

                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("IXVW") && (ir.Equals("602"))
                                && (a[0] == '0' || ('a' <= a[0] && a[0] <= 'z'))
                                && (naNum % 15) == 0 && (nnNum % 14) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            a = "o";
                        }
                    }
                }

                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("IXNW") && (ir.Equals("605"))
                                && (a[0] == '0' || ('A' <= a[0] && a[0] <= 'Z'))
                                && (naNum % 16) == 0 && (nnNum % 13) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            a = "O";
                        }
                    }
                }


                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("IXNW") && (ir.Equals("610"))
                                && (a[0] == '0' || ('A' <= a[0] && a[0] <= 'Z'))
                                && (naNum % 15) == 0 && (nnNum % 12) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            a = "O";
                        }
                    }
                }

                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("IXNW") && (ir.Equals("619"))
                                && (a[0] == '0' || ('A' <= a[0] && a[0] <= 'Z'))
                                && (naNum % 14) == 0 && (nnNum % 13) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            a = "O";
                        }
                    }
                }

                if (!blKeyOk)
                {
                    blKeyOk = (h.Equals("IXVW") && (ir.Equals("619"))
                                && (a[0] == '0' || ('a' <= a[0] && a[0] <= 'z'))
                                && (naNum % 13) == 0 && (nnNum % 12) == 0);
                    if (blKeyOk)
                    {
                        if (a[0] == '0') {
                            a = "o";
                        }
                    }
                }

                if (blKeyOk)
                {
                    // The rebuilt key puts the hyphen after the eighth character, matching the
                    // mask, and uses the uppercased head and the digit-mapped number fields,
                    // giving 15 characters in all.
                    key = h + ir + a + "-" + na + nn;
                }
            }
            
            return blKeyOk;
        }

        //------------------------------------------------------------------
        static string ValidateNumber(string inValue) {
            // Maps o and O to 0, l to 1, and g and q to 9; for example "lO5" becomes "105". Any
            // other letter stays as it is, which makes int.TryParse fail for the number fields,
            // while the section field is only compared as text.
            string o = inValue.Replace('o', '0').Replace('O', '0').Replace('l', '1').Replace('g', '9').Replace('q', '9');
            return o;
        }
    }
}
