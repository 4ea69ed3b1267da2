namespace Intercom.SuperPrint
{
    partial class PrSystemDetailSettingForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent()
        {
            this.grpDisplay = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbPreviewResolution = new System.Windows.Forms.ComboBox();
            this.chkMonochromePreview = new System.Windows.Forms.CheckBox();
            this.chkReflectSavingRate = new System.Windows.Forms.CheckBox();
            this.grpAction = new System.Windows.Forms.GroupBox();
            this.chkPrinterAbility = new System.Windows.Forms.CheckBox();
            this.chkAutoChangeDisablePrintedPage = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpDisplay.SuspendLayout();
            this.grpAction.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpDisplay
            // 
            this.grpDisplay.Controls.Add(this.label1);
            this.grpDisplay.Controls.Add(this.cmbPreviewResolution);
            this.grpDisplay.Controls.Add(this.chkMonochromePreview);
            this.grpDisplay.Controls.Add(this.chkReflectSavingRate);
            this.grpDisplay.Location = new System.Drawing.Point(12, 12);
            this.grpDisplay.Name = "grpDisplay";
            this.grpDisplay.Size = new System.Drawing.Size(418, 110);
            this.grpDisplay.TabIndex = 0;
            this.grpDisplay.TabStop = false;
            this.grpDisplay.Text = "表示";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(101, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "プレビュー解像度：";
            // 
            // cmbPreviewResolution
            // 
            this.cmbPreviewResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPreviewResolution.FormattingEnabled = true;
            this.cmbPreviewResolution.Items.AddRange(new object[] {
            "低解像度",
            "通常",
            "高解像度"});
            this.cmbPreviewResolution.Location = new System.Drawing.Point(130, 22);
            this.cmbPreviewResolution.Name = "cmbPreviewResolution";
            this.cmbPreviewResolution.Size = new System.Drawing.Size(150, 20);
            this.cmbPreviewResolution.TabIndex = 1;
            // 
            // chkMonochromePreview
            // 
            this.chkMonochromePreview.AutoSize = true;
            this.chkMonochromePreview.Location = new System.Drawing.Point(17, 54);
            this.chkMonochromePreview.Name = "chkMonochromePreview";
            this.chkMonochromePreview.Size = new System.Drawing.Size(310, 16);
            this.chkMonochromePreview.TabIndex = 2;
            this.chkMonochromePreview.Text = "カラー/モノクロの選択状態を、プレビュー画面に反映する";
            this.chkMonochromePreview.UseVisualStyleBackColor = true;
            // 
            // chkReflectSavingRate
            // 
            this.chkReflectSavingRate.AutoSize = true;
            this.chkReflectSavingRate.Location = new System.Drawing.Point(17, 80);
            this.chkReflectSavingRate.Name = "chkReflectSavingRate";
            this.chkReflectSavingRate.Size = new System.Drawing.Size(330, 16);
            this.chkReflectSavingRate.TabIndex = 3;
            this.chkReflectSavingRate.Text = "インク/トナーを削減すると、プレビュー画面も薄く表示する";
            this.chkReflectSavingRate.UseVisualStyleBackColor = true;
            // 
            // grpAction
            // 
            this.grpAction.Controls.Add(this.chkPrinterAbility);
            this.grpAction.Controls.Add(this.chkAutoChangeDisablePrintedPage);
            this.grpAction.Location = new System.Drawing.Point(12, 132);
            this.grpAction.Name = "grpAction";
            this.grpAction.Size = new System.Drawing.Size(418, 80);
            this.grpAction.TabIndex = 1;
            this.grpAction.TabStop = false;
            this.grpAction.Text = "動作";
            // 
            // chkPrinterAbility
            // 
            this.chkPrinterAbility.AutoSize = true;
            this.chkPrinterAbility.Location = new System.Drawing.Point(17, 24);
            this.chkPrinterAbility.Name = "chkPrinterAbility";
            this.chkPrinterAbility.Size = new System.Drawing.Size(220, 16);
            this.chkPrinterAbility.TabIndex = 0;
            this.chkPrinterAbility.Text = "ネットワーク プリンターを判別する";
            this.chkPrinterAbility.UseVisualStyleBackColor = true;
            // 
            // chkAutoChangeDisablePrintedPage
            // 
            this.chkAutoChangeDisablePrintedPage.AutoSize = true;
            this.chkAutoChangeDisablePrintedPage.Location = new System.Drawing.Point(17, 50);
            this.chkAutoChangeDisablePrintedPage.Name = "chkAutoChangeDisablePrintedPage";
            this.chkAutoChangeDisablePrintedPage.Size = new System.Drawing.Size(310, 16);
            this.chkAutoChangeDisablePrintedPage.TabIndex = 1;
            this.chkAutoChangeDisablePrintedPage.Text = "印刷したページのチェックを自動的に外して無効にする";
            this.chkAutoChangeDisablePrintedPage.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(224, 226);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 30);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(330, 226);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 30);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // PrSystemDetailSettingForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(442, 268);
            this.Controls.Add(this.grpDisplay);
            this.Controls.Add(this.grpAction);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrSystemDetailSettingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "詳細設定";
            this.grpDisplay.ResumeLayout(false);
            this.grpDisplay.PerformLayout();
            this.grpAction.ResumeLayout(false);
            this.grpAction.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox grpDisplay;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbPreviewResolution;
        private System.Windows.Forms.CheckBox chkMonochromePreview;
        private System.Windows.Forms.CheckBox chkReflectSavingRate;
        private System.Windows.Forms.GroupBox grpAction;
        private System.Windows.Forms.CheckBox chkPrinterAbility;
        private System.Windows.Forms.CheckBox chkAutoChangeDisablePrintedPage;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
