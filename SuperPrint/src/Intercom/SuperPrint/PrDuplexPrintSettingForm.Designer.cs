namespace Intercom.SuperPrint
{
    partial class PrDuplexPrintSettingForm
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
            this.lblPrinter = new System.Windows.Forms.Label();
            this.cmbPrinter = new System.Windows.Forms.ComboBox();
            this.grpReverse = new System.Windows.Forms.GroupBox();
            this.lblPortraitLong = new System.Windows.Forms.Label();
            this.cmbPortraitLong = new System.Windows.Forms.ComboBox();
            this.lblPortraitShort = new System.Windows.Forms.Label();
            this.cmbPortraitShort = new System.Windows.Forms.ComboBox();
            this.lblLandscapeLong = new System.Windows.Forms.Label();
            this.cmbLandscapeLong = new System.Windows.Forms.ComboBox();
            this.lblLandscapeShort = new System.Windows.Forms.Label();
            this.cmbLandscapeShort = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpReverse.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPrinter
            // 
            this.lblPrinter.AutoSize = true;
            this.lblPrinter.Location = new System.Drawing.Point(12, 15);
            this.lblPrinter.Name = "lblPrinter";
            this.lblPrinter.Size = new System.Drawing.Size(65, 12);
            this.lblPrinter.TabIndex = 0;
            this.lblPrinter.Text = "プリンター：";
            // 
            // cmbPrinter
            // 
            this.cmbPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinter.FormattingEnabled = true;
            this.cmbPrinter.Location = new System.Drawing.Point(90, 12);
            this.cmbPrinter.Name = "cmbPrinter";
            this.cmbPrinter.Size = new System.Drawing.Size(240, 20);
            this.cmbPrinter.TabIndex = 1;
            this.cmbPrinter.SelectedIndexChanged += new System.EventHandler(this.cmbPrinter_SelectedIndexChanged);
            // 
            // grpReverse
            // 
            this.grpReverse.Controls.Add(this.lblPortraitLong);
            this.grpReverse.Controls.Add(this.cmbPortraitLong);
            this.grpReverse.Controls.Add(this.lblPortraitShort);
            this.grpReverse.Controls.Add(this.cmbPortraitShort);
            this.grpReverse.Controls.Add(this.lblLandscapeLong);
            this.grpReverse.Controls.Add(this.cmbLandscapeLong);
            this.grpReverse.Controls.Add(this.lblLandscapeShort);
            this.grpReverse.Controls.Add(this.cmbLandscapeShort);
            this.grpReverse.Location = new System.Drawing.Point(12, 45);
            this.grpReverse.Name = "grpReverse";
            this.grpReverse.Size = new System.Drawing.Size(318, 150);
            this.grpReverse.TabIndex = 2;
            this.grpReverse.TabStop = false;
            this.grpReverse.Text = "両面印刷の反転方法";
            // 
            // lblPortraitLong
            // 
            this.lblPortraitLong.AutoSize = true;
            this.lblPortraitLong.Location = new System.Drawing.Point(15, 28);
            this.lblPortraitLong.Name = "lblPortraitLong";
            this.lblPortraitLong.Size = new System.Drawing.Size(113, 12);
            this.lblPortraitLong.TabIndex = 0;
            this.lblPortraitLong.Text = "縦向き・長辺綴じ：";
            // 
            // cmbPortraitLong
            // 
            this.cmbPortraitLong.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPortraitLong.FormattingEnabled = true;
            this.cmbPortraitLong.Location = new System.Drawing.Point(140, 25);
            this.cmbPortraitLong.Name = "cmbPortraitLong";
            this.cmbPortraitLong.Size = new System.Drawing.Size(150, 20);
            this.cmbPortraitLong.TabIndex = 1;
            // 
            // lblPortraitShort
            // 
            this.lblPortraitShort.AutoSize = true;
            this.lblPortraitShort.Location = new System.Drawing.Point(15, 58);
            this.lblPortraitShort.Name = "lblPortraitShort";
            this.lblPortraitShort.Size = new System.Drawing.Size(113, 12);
            this.lblPortraitShort.TabIndex = 2;
            this.lblPortraitShort.Text = "縦向き・短辺綴じ：";
            // 
            // cmbPortraitShort
            // 
            this.cmbPortraitShort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPortraitShort.FormattingEnabled = true;
            this.cmbPortraitShort.Location = new System.Drawing.Point(140, 55);
            this.cmbPortraitShort.Name = "cmbPortraitShort";
            this.cmbPortraitShort.Size = new System.Drawing.Size(150, 20);
            this.cmbPortraitShort.TabIndex = 3;
            // 
            // lblLandscapeLong
            // 
            this.lblLandscapeLong.AutoSize = true;
            this.lblLandscapeLong.Location = new System.Drawing.Point(15, 88);
            this.lblLandscapeLong.Name = "lblLandscapeLong";
            this.lblLandscapeLong.Size = new System.Drawing.Size(113, 12);
            this.lblLandscapeLong.TabIndex = 4;
            this.lblLandscapeLong.Text = "横向き・長辺綴じ：";
            // 
            // cmbLandscapeLong
            // 
            this.cmbLandscapeLong.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLandscapeLong.FormattingEnabled = true;
            this.cmbLandscapeLong.Location = new System.Drawing.Point(140, 85);
            this.cmbLandscapeLong.Name = "cmbLandscapeLong";
            this.cmbLandscapeLong.Size = new System.Drawing.Size(150, 20);
            this.cmbLandscapeLong.TabIndex = 5;
            // 
            // lblLandscapeShort
            // 
            this.lblLandscapeShort.AutoSize = true;
            this.lblLandscapeShort.Location = new System.Drawing.Point(15, 118);
            this.lblLandscapeShort.Name = "lblLandscapeShort";
            this.lblLandscapeShort.Size = new System.Drawing.Size(113, 12);
            this.lblLandscapeShort.TabIndex = 6;
            this.lblLandscapeShort.Text = "横向き・短辺綴じ：";
            // 
            // cmbLandscapeShort
            // 
            this.cmbLandscapeShort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLandscapeShort.FormattingEnabled = true;
            this.cmbLandscapeShort.Location = new System.Drawing.Point(140, 115);
            this.cmbLandscapeShort.Name = "cmbLandscapeShort";
            this.cmbLandscapeShort.Size = new System.Drawing.Size(150, 20);
            this.cmbLandscapeShort.TabIndex = 7;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(124, 207);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 30);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(230, 207);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 30);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // PrDuplexPrintSettingForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(342, 249);
            this.Controls.Add(this.lblPrinter);
            this.Controls.Add(this.cmbPrinter);
            this.Controls.Add(this.grpReverse);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrDuplexPrintSettingForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "両面印刷設定";
            this.Load += new System.EventHandler(this.PrDuplexPrintSettingForm_Load);
            this.grpReverse.ResumeLayout(false);
            this.grpReverse.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblPrinter;
        private System.Windows.Forms.ComboBox cmbPrinter;
        private System.Windows.Forms.GroupBox grpReverse;
        private System.Windows.Forms.Label lblPortraitLong;
        private System.Windows.Forms.ComboBox cmbPortraitLong;
        private System.Windows.Forms.Label lblPortraitShort;
        private System.Windows.Forms.ComboBox cmbPortraitShort;
        private System.Windows.Forms.Label lblLandscapeLong;
        private System.Windows.Forms.ComboBox cmbLandscapeLong;
        private System.Windows.Forms.Label lblLandscapeShort;
        private System.Windows.Forms.ComboBox cmbLandscapeShort;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
