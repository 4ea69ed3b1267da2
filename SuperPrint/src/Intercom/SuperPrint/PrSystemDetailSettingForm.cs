/*
 * Edits five preview and printer options in a modal dialog and returns them through read-only
 * properties. The constructor first stores the caller's values in the properties and then copies
 * them into the controls. A caller that reads the properties after a cancel therefore gets its own
 * values back unchanged. Only btnOK_Click copies the controls back, mapping the combo index
 * through FLT_PREVIEW_RESOLUTIONS, and sets ClickOK. ClickOK stays false on any other way of
 * closing.
 */
using System;
using System.Windows.Forms;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// システム設定の詳細設定フォーム
    /// </summary>
    public partial class PrSystemDetailSettingForm : Form
    {
        /// <summary>プレビュー解像度（cmbPreviewResolution の項目順）</summary>
        private static readonly float[] FLT_PREVIEW_RESOLUTIONS = { 0.5F, 1.0F, 4.0F };

        /// <summary>［OK］で閉じたか</summary>
        public bool ClickOK { get; private set; }

        /// <summary>プレビュー解像度（0.5:低 1:通常 4:高）</summary>
        public float PreviewResolution { get; private set; }

        /// <summary>カラー/モノクロの選択状態をプレビューに反映するか</summary>
        public bool MonochromePreviewFlag { get; private set; }

        /// <summary>インク/トナー削減をプレビューに反映するか</summary>
        public bool IsReflectSavingRate2Preview { get; private set; }

        /// <summary>ネットワーク プリンターを判別するか</summary>
        public bool EnablePrinterAbility { get; private set; }

        /// <summary>印刷したページを自動的に無効にするか</summary>
        public bool IsAutoChangeDisablePrintedPage { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_bolIsCustom">カスタム設定を編集するか</param>
        public PrSystemDetailSettingForm(bool _bolIsCustom, float _fltPreviewResolution, bool _bolMonochromePreviewFlag, bool _bolIsReflectSavingRate2Preview, bool _bolEnablePrinterAbility, bool _bolIsAutoChangeDisablePrintedPage)
        {
            InitializeComponent();

            // The title gains the custom-setting suffix only when _bolIsCustom is true; the flag
            // affects nothing else in this form.
            this.Text = "Print Expert - 詳細設定" + (_bolIsCustom ? "（カスタム設定）" : "");

            // The properties are seeded before the controls are filled so that they already hold
            // the caller's values if the dialog is cancelled.
            this.PreviewResolution = _fltPreviewResolution;
            this.MonochromePreviewFlag = _bolMonochromePreviewFlag;
            this.IsReflectSavingRate2Preview = _bolIsReflectSavingRate2Preview;
            this.EnablePrinterAbility = _bolEnablePrinterAbility;
            this.IsAutoChangeDisablePrintedPage = _bolIsAutoChangeDisablePrintedPage;

            // 0.5 と 4 以外は「通常」
            int intIndex = Array.IndexOf(FLT_PREVIEW_RESOLUTIONS, _fltPreviewResolution);
            // Array.IndexOf compares floats exactly, so a value such as 2.0 gives -1 and selects
            // index 1, the 1.0 entry. Pressing OK then stores 1.0, while cancelling keeps 2.0 in
            // PreviewResolution.
            this.cmbPreviewResolution.SelectedIndex = (intIndex < 0) ? 1 : intIndex;
            this.chkMonochromePreview.Checked = _bolMonochromePreviewFlag;
            this.chkReflectSavingRate.Checked = _bolIsReflectSavingRate2Preview;
            this.chkPrinterAbility.Checked = _bolEnablePrinterAbility;
            this.chkAutoChangeDisablePrintedPage.Checked = _bolIsAutoChangeDisablePrintedPage;
        }

        /// <summary>
        /// ［OK］ボタンのクリックイベント
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The combo's items must keep the same order and count as FLT_PREVIEW_RESOLUTIONS,
            // because the selected index is used directly as the array index; index 2 gives 4.0.
            this.PreviewResolution = FLT_PREVIEW_RESOLUTIONS[this.cmbPreviewResolution.SelectedIndex];
            this.MonochromePreviewFlag = this.chkMonochromePreview.Checked;
            this.IsReflectSavingRate2Preview = this.chkReflectSavingRate.Checked;
            this.EnablePrinterAbility = this.chkPrinterAbility.Checked;
            this.IsAutoChangeDisablePrintedPage = this.chkAutoChangeDisablePrintedPage.Checked;
            // ClickOK is set only here, so it stays false when the dialog is closed any other way.
            this.ClickOK = true;

            // The OK result lets a ShowDialog caller test the outcome without reading ClickOK.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
