/*
 * Dialog that edits, one printer at a time, how duplex pages are reversed in four cases: portrait
 * or landscape, bound on the long or short side. The constructor fills the four mode lists and the
 * list of installed printers. Load selects the default printer, and that selection raises
 * SelectedIndexChanged. The handler loads that printer's settings through the shared
 * PrSettingsParserEx into m_printerSettings and shows them. OK writes the four choices back into
 * the same object and saves it under the printer name. OK is disabled when no printer is installed
 * or when loading fails, so a failed load is not followed by a save.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// 両面印刷設定フォーム（プリンター毎の反転方法）
    /// </summary>
    public partial class PrDuplexPrintSettingForm : Form
    {
        /// <summary>
        /// プリンター設定パーサー
        /// </summary>
        private PrSettingsParserEx m_spePrinterSettings;

        /// <summary>
        /// 編集中のプリンター設定
        /// </summary>
        private PrPrinterSettings m_printerSettings;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_spe">プリンター設定パーサー</param>
        public PrDuplexPrintSettingForm(PrSettingsParserEx _spe)
        {
            InitializeComponent();

            this.m_spePrinterSettings = _spe;

            // 反転方法の項目は PrPrinterSettings.DuplexMode の順
            foreach (ComboBox cmb in new ComboBox[] { this.cmbPortraitLong, this.cmbPortraitShort, this.cmbLandscapeLong, this.cmbLandscapeShort })
            {
                // Because the items follow the enum order, a list index equals the DuplexMode
                // value in both directions.
                cmb.Items.AddRange(new object[] { "無効", "綴じ", "反転印刷" });
            }

            foreach (string strPrinter in PrinterSettings.InstalledPrinters)
            {
                this.cmbPrinter.Items.Add(strPrinter);
            }
        }

        /// <summary>
        /// Loadイベント
        /// </summary>
        private void PrDuplexPrintSettingForm_Load(object sender, EventArgs e)
        {
            this.Text = "Print Expert - 両面印刷設定";
            if (this.cmbPrinter.Items.Count > 0)
            {
                // 通常使用するプリンターを選択する
                int intIndex = this.cmbPrinter.Items.IndexOf(new PrinterSettings().PrinterName);
                // Setting SelectedIndex here raises SelectedIndexChanged, which loads that
                // printer's settings.
                this.cmbPrinter.SelectedIndex = (intIndex < 0) ? 0 : intIndex;
            }
            else
            {
                // With no printers there is nothing to load or save.
                this.btnOK.Enabled = false;
            }
        }

        /// <summary>
        /// プリンター選択の変更イベント
        /// </summary>
        private void cmbPrinter_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Settings are stored per printer, keyed by the printer name shown in the
                    // list.
                    this.m_printerSettings = (PrPrinterSettings)this.m_spePrinterSettings.Load(typeof(PrPrinterSettings), (string)this.cmbPrinter.SelectedItem);
                }
                catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                {
                    // 設定ファイルが無いプリンターは既定値
                    this.m_printerSettings = new PrPrinterSettings();
                }

                // A stored value above 2 has no matching item and makes SelectedIndex throw; the
                // outer catch then disables OK and shows the error.
                this.cmbPortraitLong.SelectedIndex = (int)this.m_printerSettings.PortraitLongSideReverseMode;
                this.cmbPortraitShort.SelectedIndex = (int)this.m_printerSettings.PortraitShortSideReverseMode;
                this.cmbLandscapeLong.SelectedIndex = (int)this.m_printerSettings.LandscapeLongSideReverseMode;
                this.cmbLandscapeShort.SelectedIndex = (int)this.m_printerSettings.LandscapeShortSideReverseMode;
                this.btnOK.Enabled = true;
            }
            catch (Exception ex)
            {
                // Disabling OK keeps the previous printer's settings object, still held in
                // m_printerSettings, from being saved under this printer's name.
                this.btnOK.Enabled = false;
                string strMsg = "プリンター設定ファイルが読み込めません。\r\n" + ex.Message;
                PrCommon.EventLog_OutputLogMessage("e " + strMsg);
                MessageBox.Show(this, strMsg, "Print Expert - 両面印刷設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// ［OK］ボタンのクリックイベント
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                this.m_printerSettings.PortraitLongSideReverseMode = (PrPrinterSettings.DuplexMode)this.cmbPortraitLong.SelectedIndex;
                this.m_printerSettings.PortraitShortSideReverseMode = (PrPrinterSettings.DuplexMode)this.cmbPortraitShort.SelectedIndex;
                this.m_printerSettings.LandscapeLongSideReverseMode = (PrPrinterSettings.DuplexMode)this.cmbLandscapeLong.SelectedIndex;
                this.m_printerSettings.LandscapeShortSideReverseMode = (PrPrinterSettings.DuplexMode)this.cmbLandscapeShort.SelectedIndex;
                // The object saved is the one loaded for the selected printer, so the settings go
                // back under the same name they were loaded with.
                this.m_spePrinterSettings.Save(this.m_printerSettings, (string)this.cmbPrinter.SelectedItem);

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                // After a failed save the dialog stays open, because DialogResult is set only on
                // success.
                string strMsg = "両面印刷設定が保存できません。\r\n" + ex.Message;
                PrCommon.EventLog_OutputLogMessage("e " + strMsg);
                MessageBox.Show(this, strMsg, "Print Expert - 両面印刷設定", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
