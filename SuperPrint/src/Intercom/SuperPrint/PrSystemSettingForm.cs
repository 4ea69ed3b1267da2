/*
 * Lets the user choose a folder for temporary files and one of three preset bundles of five
 * preview and print settings, or a custom bundle, and passes the result to whatever handler is
 * attached to SaveSettings. A constructor calls Init, which claims a named mutex and throws when
 * another holder already has it; FormClosed closes that handle. Load reads the stored values into
 * the five m_ fields and selects the matching preset, or adds and selects the custom entry at
 * index 3. The combo index then drives both the description in txtInfo and GetSettings, which
 * btnRegist_Click and btnEditDetails_Click use to get the values to save or edit. The detail
 * dialog writes its results back into the same five fields and reselects the combo.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using System.Resources;

namespace Intercom.SuperPrint
{
    #region システム設定フォーム
    /// <summary>
    /// システム設定フォームクラス
    /// </summary>
    public partial class PrSystemSettingForm : Form
    {
        #region 定数定義

        /// <summary>
        /// カスタム設定 定数
        /// </summary>
        private const string STR_CUSTOM_SETTINGS = "（カスタム設定）";

        #endregion

        #region プライベートメンバー
 
        /// <summary>
        /// 実行確認用のミューテックス
        /// </summary>
        private Mutex m_runningMutex = null;

        /// <summary>
        /// ユーザー設定パーサー
        /// </summary>
        private PrSettingsParserEx m_speUserSettings;

        /// <summary>
        /// プレビュー解像度フラグ
        /// </summary>
        private float m_fltPreviewResolution = 1.0F;

        /// <summary>
        /// 印刷時にカラー/モノクロ切り替えを、プレビュー画面に表示するかどうかの保存用
        /// </summary>
        private bool m_bolMonochromePreviewFlag = false;

        /// <summary>
        /// インク/トナー削減の反映を行うか
        /// </summary>
        private bool m_bolIsReflectSavingRate2Preview = false;

        /// <summary>
        /// プリンターの機能をチェックフラグの保存用
        /// </summary>
        private bool m_bolEnablePrinterAbility = false;

        /// <summary>
        /// 印刷ページがあった場合、自動的に無効にするかのフラグの保存用 
        /// </summary>
        private bool m_bolIsAutoChangeDisablePrintedPage = false;

        #endregion

        #region システム設定イベント

        /// <summary>
        /// システム設定の保存と反映イベントハンドラ
        /// </summary>
        /// <param name="_strEmfFolderPath">EMF形式ファイルを保持するフォルダーパス</param>
        /// <param name="_fltPreviewResolution">プレビュー解像度（1:通常 0.5:低 4:高）</param>
        /// <param name="_bolMonochromePreviewFlag">印刷時にカラー/モノクロ切り替えをプレビューに反映するかのフラグ</param>
        /// <param name="_bolIsReflectSavingRate2Preview">インク/トナー削減の反映を行うか</param>
        /// <param name="_bolEnablePrinterAbility">プリンターの機能をチェックするか</param>
        /// <param name="_bolIsAutoChangeDisablePrintedPage">印刷ページがあった場合、自動的に無効にするかのフラグ</param>
        public delegate void SaveSystemSettingEventHandler(string _strEmfFolderPath, float _fltPreviewResolution, bool _bolMonochromePreviewFlag, bool _bolIsReflectSavingRate2Preview, bool _bolEnablePrinterAbility, bool _bolIsAutoChangeDisablePrintedPage);

        #endregion

        #region 公開イベント

        /// <summary>
        /// Raised only by btnRegist_Click, with the normalised folder path and the five values of
        /// the current selection; if no handler is attached the click reports an error and the
        /// dialog stays open.
        /// </summary>
        public event SaveSystemSettingEventHandler SaveSettings;

        #endregion

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public PrSystemSettingForm()
        {
            // Designer setup must run first, because Init below replaces the caption that
            // InitializeComponent sets to "設定".
            this.InitializeComponent();

            // A null parser makes the Load handler create its own one from an XmlSerializer for
            // PrUserSettings.
            this.Init(null);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PrSystemSettingForm(PrSettingsParserEx _spe)
        {
            this.InitializeComponent();

            // The supplied parser is kept and used by Load in place of a newly built one.
            this.Init(_spe);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Init(PrSettingsParserEx _spe)
        {
            this.Text = "Print Expert - システム設定";

            this.m_speUserSettings = _spe;

            // When the mutex check fails the constructor throws, so the caller never gets a form
            // object and must be ready to catch this exception.
            if (this.mf_CanExecute() == false)
            {
                throw new Exception("既に起動しています。");
            }
        }

        /// <summary>
        /// 二重起動のチェック
        /// </summary>
        /// <returns></returns>
        private Boolean mf_CanExecute()
        {
            bool bolMutexCreated = true;
            bool bolMutexCheck = false;

            //----------------------------------------------------------------------------
            // 実行中ファイルのテスト
            this.m_runningMutex = new Mutex(false, "SymeNoSystemSettingFormMutex", out bolMutexCreated);

            //----------------------------------------------------------------------------
            // 実行ファイルはまだ存在していない
            // 実行中ファイルのチェック
            if (bolMutexCreated == false)
            {
                // The name already existed, so another holder is present; the check fails at once
                // without trying to wait.
                bolMutexCheck = false;
            }
            else
            {
                // A timeout of 0 tries to take ownership without blocking; on success the handle
                // stays in m_runningMutex until FormClosed closes it.
                bolMutexCheck = this.m_runningMutex.WaitOne(0, false);
            }

            //----------------------------------------------------------------------------
            // 問題ありならばクローズ
            if (bolMutexCheck == false)
            {
                // On failure the handle is closed and the field cleared, so FormClosed later finds
                // nothing to close.
                this.m_runningMutex.Close();
                this.m_runningMutex = null;
            }

            // True only when this call both created the name and acquired it.
            return bolMutexCheck;
        }

        /// <summary>
        /// 設定情報の取得
        /// </summary>
        /// <param name="_intSettingType"></param>
        /// <param name="_fltPreviewResolution"></param>
        /// <param name="_bolMonochromePreviewFlag"></param>
        /// <param name="_bolIsReflectSavingRate2Preview"></param>
        /// <param name="_bolEnablePrinterAbility"></param>
        /// <param name="_bolIsAutoChangeDisablePrintedPage"></param>
        private void GetSettings(int _intSettingType, ref float _fltPreviewResolution, ref bool _bolMonochromePreviewFlag, ref bool _bolIsReflectSavingRate2Preview, ref bool _bolEnablePrinterAbility, ref bool _bolIsAutoChangeDisablePrintedPage)
        {
            // Indexes 0 to 2 give fixed presets and 3 copies the custom fields; any other index,
            // such as -1 when nothing is selected, leaves the ref values as the caller set them,
            // which both callers set to 1.0F and all false.
            if (_intSettingType == 0)   //おすすめ設定
            {
                // Preset 0: normal resolution 1.0 with monochrome preview on and the other three
                // flags off.
                _fltPreviewResolution = 1.0F;
                _bolMonochromePreviewFlag = true;
                _bolIsReflectSavingRate2Preview = false;
                _bolEnablePrinterAbility = false;
                _bolIsAutoChangeDisablePrintedPage = false;
            }
            else if (_intSettingType == 1) //速度重視
            {
                // Preset 1: low resolution 0.5 and every flag off.
                _fltPreviewResolution = 0.5F;
                _bolMonochromePreviewFlag = false;
                _bolIsReflectSavingRate2Preview = false;
                _bolEnablePrinterAbility = false;
                _bolIsAutoChangeDisablePrintedPage = false;
            }
            else if (_intSettingType == 2) //画質重視
            {
                // Preset 2: high resolution 4.0 with three flags on.
                _fltPreviewResolution = 4.0F;
                _bolMonochromePreviewFlag = true;
                _bolIsReflectSavingRate2Preview = true;
                _bolEnablePrinterAbility = true;
                // Auto-disable is false in all three presets, so a true value can only come from
                // the custom branch.
                _bolIsAutoChangeDisablePrintedPage = false;
            }
            else if (_intSettingType == 3)  // カスタム設定
            {
                // Custom values are whatever Load read or the detail dialog last wrote into the
                // fields.
                _fltPreviewResolution = this.m_fltPreviewResolution;
                _bolMonochromePreviewFlag = this.m_bolMonochromePreviewFlag;
                _bolIsReflectSavingRate2Preview = this.m_bolIsReflectSavingRate2Preview;
                _bolEnablePrinterAbility = this.m_bolEnablePrinterAbility;
                _bolIsAutoChangeDisablePrintedPage = this.m_bolIsAutoChangeDisablePrintedPage;
            }
        }

        #region 設定フォームイベント

        /// <summary>
        /// PrSettingFormのLoadイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrSettingForm_Load(object sender, EventArgs e)
        {
            PrAgentSettings agentSettings;
            PrUserSettings userSettings;

            try
            {
                //---------------------
                //ParseSetting
                agentSettings = new PrAgentSettings();
                // Only the default constructor leaves the parser null, so it is built here on
                // first use.
                if (this.m_speUserSettings == null)
                {
                    this.m_speUserSettings = new PrSettingsParserEx(new XmlSerializer(typeof(PrUserSettings)));
                }
                // The as cast yields null if Load returns another type; the next access then
                // throws and the outer catch reports the error and closes the form.
                userSettings = this.m_speUserSettings.Load(typeof(PrUserSettings)) as PrUserSettings;

                //---------------------
                //Initialize components
                this.txtEmfFolderPath.Text = agentSettings.EmfFolder;

                // Values come from two sources: resolution, ink saving reflection and auto-disable
                // from the user settings, monochrome preview and printer ability from the agent
                // settings.
                this.m_fltPreviewResolution = userSettings.PreviewResolution;
                this.m_bolMonochromePreviewFlag = agentSettings.MonochromePreviewFlag;
				this.m_bolIsReflectSavingRate2Preview = userSettings.IsReflectSavingRate2Preview;
                this.m_bolEnablePrinterAbility = agentSettings.EnablePrinterAbility;
                this.m_bolIsAutoChangeDisablePrintedPage = userSettings.IsAutoChangeDisablePrintedPage;

                // Presets are tested in the order 0, 1, 2, and the first match wins; only a
                // combination matching none becomes custom.
                if (PrSystemSettingUtil.IsRecommendationSettings(this.m_fltPreviewResolution, this.m_bolMonochromePreviewFlag, this.m_bolIsReflectSavingRate2Preview, this.m_bolEnablePrinterAbility, this.m_bolIsAutoChangeDisablePrintedPage))
                {
                    // Setting SelectedIndex from its initial -1 raises SelectedIndexChanged, which
                    // fills txtInfo.
                    this.cmbSettingType.SelectedIndex = 0;
                }
                else if (PrSystemSettingUtil.IsSpeedValuingSettings(this.m_fltPreviewResolution, this.m_bolMonochromePreviewFlag, this.m_bolIsReflectSavingRate2Preview, this.m_bolEnablePrinterAbility, this.m_bolIsAutoChangeDisablePrintedPage))
                {
                    this.cmbSettingType.SelectedIndex = 1;
                }
                else if (PrSystemSettingUtil.IsQualityValuingSettings(this.m_fltPreviewResolution, this.m_bolMonochromePreviewFlag, this.m_bolIsReflectSavingRate2Preview, this.m_bolEnablePrinterAbility, this.m_bolIsAutoChangeDisablePrintedPage))
                {
                    this.cmbSettingType.SelectedIndex = 2;
                }
                else
                {
                    // The designer list holds only three items, so index 3 exists only after the
                    // custom entry is added; the Contains check keeps the entry from being added
                    // twice.
                    if (this.cmbSettingType.Items.Contains(STR_CUSTOM_SETTINGS) == false)
                    {
                        this.cmbSettingType.Items.Add(STR_CUSTOM_SETTINGS);
                    }

                    this.cmbSettingType.SelectedIndex = 3;
                }

                //---------------------
                //システム設定枠からはみ出している場合はサイズ変更を行う。
                try
                {
                    // Each top-level control is tested against the client rectangle; with the
                    // designer sizes, btnRegist at (324,313) and size 100x30 ends at right 424 and
                    // bottom 343, inside a 542x360 client area.
                    foreach (Control cc in this.Controls)
                    {
                        // A control that is inside on all four edges is skipped.
                        if (cc.Left >= this.ClientRectangle.Left && this.ClientRectangle.Right >= cc.Left + cc.Width && cc.Top >= this.ClientRectangle.Top && this.ClientRectangle.Bottom >= cc.Top + cc.Height)
                            continue;

                        //はみ出していた場合はサイズ調整
                        this.AutoSize = true;
                        // One overflowing control is enough to turn on AutoSize, so the loop stops
                        // there.
                        break;
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Any failure while reading or matching the settings is logged, shown, and the
                // form closes itself from within Load.
                String strMsg = "システム設定を表示することができません。\r\n" + ex.Message;
                PrCommon.EventLog_OutputLogMessage("e " + strMsg);
                MessageBox.Show(strMsg, "Print Expert - システム設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // 警告メッセージを表示して終了する
                this.Close();
            }
        }

        /// <summary>
        /// PrSettingFormのFormClosedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrSystemSettingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // The field is null when the mutex check failed or the handle was already closed.
                if (this.m_runningMutex != null)
                {
                    // Closing this handle lets a later form's check succeed once no other handle
                    // to the name remains.
                    this.m_runningMutex.Close();
                    this.m_runningMutex = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// 登録クリック
        /// </summary>
        private void btnRegist_Click(object sender, EventArgs e)
        {
            // エラーメッセージ
            String strMsg = null;

            try
            {
                this.Cursor = Cursors.WaitCursor;

                //---------------------
                //レジスト用イベント
                if (this.SaveSettings == null)
                {
                    // The handler is checked before any input validation, so a missing handler is
                    // reported even for a valid folder.
                    throw new Exception("システム設定の保存イベントが設定されていません。");
                }

                //---------------------
                //エラー：設定ファイルのフォルダの値が設定されていない
                if (this.txtEmfFolderPath.Text == "")
                {
                    // Only an exactly empty string is rejected here; text of spaces passes this
                    // check.
                    throw new Exception("テンポラリ ファイルの出力フォルダーが指定されていません。");
                }

                //---------------------
                //エラー：設定ファイルのフォルダの値に不正な文字がある場合
                char[] acInvalidChars = Path.GetInvalidPathChars();
                // Each character that Path.GetInvalidPathChars returns is searched for, and the
                // first one found aborts the save.
                foreach (char cInvalidChar in acInvalidChars)
                {
                    if (this.txtEmfFolderPath.Text.IndexOf(cInvalidChar) > -1)
                    {
                        throw new Exception("指定されたテンポラリ ファイルの出力フォルダーに\r\n無効な文字が含まれています。");
                    }
                }

                //---------------------
                string strEmfFolderPath = this.txtEmfFolderPath.Text;
                // A trailing backslash is added so that GetDirectoryName below returns the folder
                // itself and not its parent: "C:\Temp" becomes "C:\Temp\", GetDirectoryName gives
                // "C:\Temp", and the result is "C:\Temp\" again.
                if (!this.txtEmfFolderPath.Text.EndsWith(@"\"))
                {
                    strEmfFolderPath = this.txtEmfFolderPath.Text + @"\";
                }

                //---------------------
                //エラー：設定ファイルのフォルダの値に不正な文字がある場合
                try
                {
                    // For "C:\Temp\" the root is "C:\".
                    String strRoot = Path.GetPathRoot(strEmfFolderPath);
                    // A root such as "C:" comes back without a backslash; one is appended so it
                    // can compare with the path, which always ends in one.
                    if (!strRoot.EndsWith(@"\")) { strRoot = strRoot + @"\"; }

                    // The comparison ignores case, so "c:\" equals "C:\"; a bare root is kept as
                    // is and not passed to GetDirectoryName.
                    if (String.Compare(strEmfFolderPath, strRoot, true) != 0)
                    {
                        // GetDirectoryName drops the empty last segment after the trailing
                        // backslash, and the next line restores the backslash.
                        strEmfFolderPath = Path.GetDirectoryName(strEmfFolderPath);
                        strEmfFolderPath = strEmfFolderPath + @"\";
                    }
                }
                catch
                {
                    // Any exception from the path calls is reported as invalid characters in the
                    // folder.
                    throw new Exception("指定されたテンポラリ ファイルの出力フォルダーに\r\n無効な文字が含まれています。");
                }

                // These defaults survive only when the selected index is outside 0 to 3.
                float fltPreviewResolution = 1.0F;
                bool bolMonochromePreviewFlag = false;
                bool bolIsReflectSavingRate2Preview = false;
                bool bolEnablePrinterAbility = false;
                bool bolIsAutoChangeDisablePrintedPage = false;

                // The values saved are those of the selected preset, or the custom fields when
                // index 3 is selected.
                this.GetSettings(this.cmbSettingType.SelectedIndex, ref fltPreviewResolution, ref bolMonochromePreviewFlag, ref bolIsReflectSavingRate2Preview, ref bolEnablePrinterAbility, ref bolIsAutoChangeDisablePrintedPage);

                //---------------------
                //システム設定保存イベント呼び出し
                this.SaveSettings(strEmfFolderPath, fltPreviewResolution, bolMonochromePreviewFlag, bolIsReflectSavingRate2Preview, bolEnablePrinterAbility, bolIsAutoChangeDisablePrintedPage);

                //---------------------
                //成功...
                this.DialogResult = DialogResult.OK;
                // The dialog closes with OK only after the handler returns; if the handler throws,
                // the catch reports the error and the form stays open with the input intact.
                this.Close();
            }
            catch (Exception ex)
            {
                // The exception text is appended below a fixed heading, and the message is both
                // logged and shown.
                strMsg = "システム設定情報が保存できません。\r\n\r\n"
                    + ex.Message;

                PrCommon.EventLog_OutputLogMessage("e " + strMsg);
                MessageBox.Show(strMsg, "Print Expert - システム設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                try
                {
                    // The cursor is restored on every path, and the inner try keeps a failure here
                    // from leaving the handler.
                    this.Cursor = Cursors.Default;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// EMFフォルダ参照ボタンクリックイベント
        /// </summary>
        private void btnRefEmfFolderPath_Click(object sender, EventArgs e)
        {
            try
            {
                //---------------------
                //ダイアログ設定
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.ShowNewFolderButton = true;
                    dialog.Description = "テンポラリ ファイルの出力フォルダーを指定してください";
                    // Browsing starts from the folder currently typed in the box.
                    dialog.SelectedPath = this.txtEmfFolderPath.Text;

                    //---------------------
                    //フォルダー選択ダイアログ表示
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // Only an OK result overwrites the text; the selected path has no trailing
                        // backslash, which btnRegist_Click adds when saving.
                        this.txtEmfFolderPath.Text = dialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                string strMsg = "EMF ファイルの出力フォルダーを参照中にエラーを検出しました。\r\n\r\n" +
                    ex.Message;
                // The error is logged and shown; the text box keeps its previous value.
                PrCommon.EventLog_OutputLogMessage("e " + strMsg);
                MessageBox.Show(strMsg, "Print Expert - システム設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 詳細設定ボタンのクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEditDetails_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                float fltPreviewResolution = 1.0F;
                bool bolMonochromePreviewFlag = false;
                bool bolIsReflectSavingRate2Preview = false;
                bool bolEnablePrinterAbility = false;
                bool bolIsAutoChangeDisablePrintedPage = false;

                // The current selection's values become the starting values of the detail dialog,
                // and its first argument is true only for the custom entry.
                this.GetSettings(this.cmbSettingType.SelectedIndex, ref fltPreviewResolution, ref bolMonochromePreviewFlag, ref bolIsReflectSavingRate2Preview, ref bolEnablePrinterAbility, ref bolIsAutoChangeDisablePrintedPage);

                // 詳細設定用フォーム
                using (PrSystemDetailSettingForm detailSettingForm = new PrSystemDetailSettingForm((this.cmbSettingType.SelectedIndex == 3), fltPreviewResolution, bolMonochromePreviewFlag, bolIsReflectSavingRate2Preview, bolEnablePrinterAbility, bolIsAutoChangeDisablePrintedPage))
                {
                    // Shown modally with this form as owner, so the code below runs after the
                    // detail dialog has closed.
                    detailSettingForm.ShowDialog(this);

                    // Nothing changes unless the detail dialog reports ClickOK.
                    if (detailSettingForm.ClickOK == true)
                    {
                        // If OK was pressed but every value equals its starting value, the fields
                        // and the selection are left as they are, so a selected preset stays
                        // selected.
                        if (fltPreviewResolution != detailSettingForm.PreviewResolution ||
                            bolMonochromePreviewFlag != detailSettingForm.MonochromePreviewFlag ||
                            bolIsReflectSavingRate2Preview != detailSettingForm.IsReflectSavingRate2Preview ||
                            bolEnablePrinterAbility != detailSettingForm.EnablePrinterAbility ||
                            bolIsAutoChangeDisablePrintedPage != detailSettingForm.IsAutoChangeDisablePrintedPage)
                        {
                            // New values always go into the custom fields, even when they equal a
                            // preset, so GetSettings and txtInfo use them for index 3.
                            this.m_fltPreviewResolution = detailSettingForm.PreviewResolution;
                            this.m_bolMonochromePreviewFlag = detailSettingForm.MonochromePreviewFlag;
                            this.m_bolIsReflectSavingRate2Preview = detailSettingForm.IsReflectSavingRate2Preview;
                            this.m_bolEnablePrinterAbility = detailSettingForm.EnablePrinterAbility;
                            this.m_bolIsAutoChangeDisablePrintedPage = detailSettingForm.IsAutoChangeDisablePrintedPage;

                            // Redrawing is held off while the list is rebuilt; EndUpdate runs in
                            // the finally block.
                            this.cmbSettingType.BeginUpdate();

                            // Removing the custom entry and adding it again makes the later
                            // SelectedIndex = 3 a real change, so SelectedIndexChanged rebuilds
                            // txtInfo from the new field values.
                            if (this.cmbSettingType.Items.Contains(STR_CUSTOM_SETTINGS) == true)
                            {
                                this.cmbSettingType.Items.Remove(STR_CUSTOM_SETTINGS);
                            }

                            // Same matching as in Load: values that equal a preset switch the
                            // combo to that preset and leave the custom entry removed.
                            if (PrSystemSettingUtil.IsRecommendationSettings(this.m_fltPreviewResolution, this.m_bolMonochromePreviewFlag, this.m_bolIsReflectSavingRate2Preview, this.m_bolEnablePrinterAbility, this.m_bolIsAutoChangeDisablePrintedPage))
                            {
                                this.cmbSettingType.SelectedIndex = 0;
                            }
                            else if (PrSystemSettingUtil.IsSpeedValuingSettings(this.m_fltPreviewResolution, this.m_bolMonochromePreviewFlag, this.m_bolIsReflectSavingRate2Preview, this.m_bolEnablePrinterAbility, this.m_bolIsAutoChangeDisablePrintedPage))
                            {
                                this.cmbSettingType.SelectedIndex = 1;
                            }
                            else if (PrSystemSettingUtil.IsQualityValuingSettings(this.m_fltPreviewResolution, this.m_bolMonochromePreviewFlag, this.m_bolIsReflectSavingRate2Preview, this.m_bolEnablePrinterAbility, this.m_bolIsAutoChangeDisablePrintedPage))
                            {
                                this.cmbSettingType.SelectedIndex = 2;
                            }
                            else
                            {
                                // The entry was removed above, so this check always adds it back
                                // before index 3 is selected.
                                if (this.cmbSettingType.Items.Contains(STR_CUSTOM_SETTINGS) == false)
                                {
                                    this.cmbSettingType.Items.Add(STR_CUSTOM_SETTINGS);
                                }

                                this.cmbSettingType.SelectedIndex = 3;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                String strMsg = "詳細設定の変更中にエラーが発生しました。\r\n" + ex.Message;

                // The error is logged and then shown with this form as the owner of the message
                // box.
                PrCommon.EventLog_OutputLogMessage("e " + strMsg);

                MessageBox.Show(this, strMsg, "Print Expert - 詳細設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                try
                {
                    // Paired with BeginUpdate above so that list redrawing resumes even when an
                    // exception occurred.
                    this.cmbSettingType.EndUpdate();
                }
                catch
                {
                }

                try
                {
                    this.Cursor = Cursors.Default;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 設定テキスト作成用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbSettingType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Fixed texts for indexes 0 to 2 describe the same values that GetSettings returns
                // for each preset.
                if (this.cmbSettingType.SelectedIndex == 0) //おすすめ設定
                {
                    this.txtInfo.Text = string.Concat(
                        "---表示---", "\r\n",
                        "・プレビュー解像度は「通常」です。", "\r\n",
                        "・カラー/モノクロの選択状態を、プレビュー画面に反映します。", "\r\n",
                        "・インク/トナーを削減しても、プレビュー画面を薄く表示しません。", "\r\n",
                        "---動作---", "\r\n",
                        "・ネットワーク プリンターを判別しません。", "\r\n",
                        "・印刷したページのチェックを自動的に外して無効にしません。", "\r\n"
                        );
                }
                else if (this.cmbSettingType.SelectedIndex == 1) //速度重視
                {
                    this.txtInfo.Text = string.Concat(
                         "---表示---", "\r\n",
                         "・プレビュー解像度は「低解像度」です。", "\r\n",
                         "・カラー/モノクロの選択状態を、プレビュー画面に反映しません。", "\r\n",
                         "・インク/トナーを削減しても、プレビュー画面を薄く表示しません。", "\r\n",
                         "---動作---", "\r\n",
                         "・ネットワーク プリンターを判別しません。", "\r\n",
                         "・印刷したページのチェックを自動的に外して無効にしません。", "\r\n"
                        );
                }
                else if (this.cmbSettingType.SelectedIndex == 2) //画質重視
                {
                    this.txtInfo.Text = string.Concat(
                         "---表示---", "\r\n",
                         "・プレビュー解像度は「高解像度」です。", "\r\n",
                         "・カラー/モノクロの選択状態を、プレビュー画面に反映します。", "\r\n",
                         "・インク/トナーを削減すると、プレビュー画面も薄く表示します。", "\r\n",
                         "---動作---", "\r\n",
                         "・ネットワーク プリンターを判別します。", "\r\n",
                         "・印刷したページのチェックを自動的に外して無効にしません。", "\r\n"
                        );
                }
                else if (this.cmbSettingType.SelectedIndex == 3)  // カスタム設定
                {
                    // Custom text is built from the five fields.
                    string strPreviewResolution = "";

                    // Exact comparisons work because the resolution is expected to be one of the
                    // literal values 0.5, 1.0 or 4.0; any other value, such as 2.0, is rewritten
                    // to 1.0 in the field itself, so a later GetSettings for index 3 also returns
                    // 1.0.
                    if (this.m_fltPreviewResolution == 0.5F)
                    {
                        strPreviewResolution = "・プレビュー解像度は「低解像度」です。";
                    }
                    else if (this.m_fltPreviewResolution == 4.0F)
                    {
                        strPreviewResolution = "・プレビュー解像度は「高解像度」です。";
                    }
                    else
                    {
                        //通常
                        this.m_fltPreviewResolution = 1.0F;
                        strPreviewResolution = "・プレビュー解像度は「通常」です。";
                    }

                    // Placeholder {2} begins with a line break, so the ink saving sentence ends up
                    // on its own line; for monochrome on and ink saving off the text reads
                    // "反映します。" followed by the "薄く表示しません" line.
                    string strDispSetting = string.Format("---表示---\r\n{0}\r\n・カラー/モノクロの選択状態を、プレビュー画面に反映{1}。{2}\r\n",
                        strPreviewResolution,
                        this.m_bolMonochromePreviewFlag ? "します" : "しません",
                        this.m_bolIsReflectSavingRate2Preview ? "\r\n・インク/トナーを削減すると、プレビュー画面も薄く表示します。" : "\r\n・インク/トナーを削減しても、プレビュー画面を薄く表示しません。");

                    // The action section fills each sentence ending with "します" or "しません" from the
                    // printer ability and auto-disable fields.
                    string strPrintSetting = string.Format("---動作---\r\n・ネットワーク プリンターを判別{0}。\r\n・印刷したページのチェックを自動的に外して無効に{1}。\r\n",
                        this.m_bolEnablePrinterAbility ? "します" : "しません",
                        this.m_bolIsAutoChangeDisablePrintedPage ? "します" : "しません");

                    // The display section comes first and the action section second, the same
                    // order as in the preset texts.
                    this.txtInfo.Text = strDispSetting + strPrintSetting;
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged; no message box appears and txtInfo keeps its
                // previous text.
                String strMsg = "システム設定の情報表示中にエラーが発生しました。\r\n" + ex.Message;

                PrCommon.EventLog_OutputLogMessage("e " + strMsg);
            }
        }
        #endregion
    }
    #endregion
}
