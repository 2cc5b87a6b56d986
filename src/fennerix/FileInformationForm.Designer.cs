using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
    partial class FileInformationForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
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
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.iconPanel = new Panel();
            this.fileNameLabel = new System.Windows.Forms.Label();
            this.fileInfoGroupBox = new System.Windows.Forms.GroupBox();
            this.typeTitleLabel = new System.Windows.Forms.Label();
            this.typeLabel = new System.Windows.Forms.Label();
            this.sizeLabel = new System.Windows.Forms.Label();
            this.sizeTitleLabel = new System.Windows.Forms.Label();
            this.placeLabel = new System.Windows.Forms.Label();
            this.placeTitleLabel = new System.Windows.Forms.Label();
            this.aclBorderGroupBox = new System.Windows.Forms.GroupBox();
            this.aclTitleLabel = new System.Windows.Forms.Label();
            this.aclGroupBox = new System.Windows.Forms.GroupBox();
            this.aclPublicRadioButton = new System.Windows.Forms.RadioButton();
            this.aclPrivateRadioButton = new System.Windows.Forms.RadioButton();
            this.aclApplyButton = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.webURLLabel = new System.Windows.Forms.Label();
            this.webURLGroupBox = new System.Windows.Forms.GroupBox();
            this.webURLHttpRadioButton = new System.Windows.Forms.RadioButton();
            this.webURLHttpsRadioButton = new System.Windows.Forms.RadioButton();
            this.copyWebURLButton = new System.Windows.Forms.Button();
            this.webURLTextBoxPanel = new System.Windows.Forms.Panel();
            this.webURLTextBox = new System.Windows.Forms.TextBox();
            this.bottomRightSpacerPanel = new System.Windows.Forms.Panel();
            this.aclGroupBox.SuspendLayout();
            this.webURLGroupBox.SuspendLayout();
            this.webURLTextBoxPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // iconPanel
            // 
            this.iconPanel.Location = new System.Drawing.Point(24, 24);
            this.iconPanel.Name = "iconPanel";
            this.iconPanel.Size = new System.Drawing.Size(64, 64);
            this.iconPanel.TabIndex = 0;
            // 
            // fileNameLabel
            // 
            this.fileNameLabel.Location = new System.Drawing.Point(116, 24);
            this.fileNameLabel.Name = "fileNameLabel";
            this.fileNameLabel.Size = new System.Drawing.Size(484, 64);
            this.fileNameLabel.TabIndex = 1;
            this.fileNameLabel.Text = "ファイル名";
            this.fileNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fileInfoGroupBox
            // 
            this.fileInfoGroupBox.Location = new System.Drawing.Point(24, 96);
            this.fileInfoGroupBox.Name = "fileInfoGroupBox";
            this.fileInfoGroupBox.Size = new System.Drawing.Size(600, 16);
            this.fileInfoGroupBox.TabIndex = 2;
            this.fileInfoGroupBox.TabStop = false;
            // 
            // typeTitleLabel
            // 
            this.typeTitleLabel.AutoSize = true;
            this.typeTitleLabel.Location = new System.Drawing.Point(24, 128);
            this.typeTitleLabel.Name = "typeTitleLabel";
            this.typeTitleLabel.Size = new System.Drawing.Size(156, 32);
            this.typeTitleLabel.TabIndex = 3;
            this.typeTitleLabel.Text = "ファイルの種類:";
            this.typeTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // typeLabel
            // 
            this.typeLabel.AutoSize = true;
            this.typeLabel.Location = new System.Drawing.Point(224, 128);
            this.typeLabel.Name = "typeLabel";
            this.typeLabel.Size = new System.Drawing.Size(151, 32);
            this.typeLabel.TabIndex = 4;
            this.typeLabel.Text = "ファイルの種類";
            this.typeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sizeLabel
            // 
            this.sizeLabel.AutoSize = true;
            this.sizeLabel.Location = new System.Drawing.Point(224, 176);
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Size = new System.Drawing.Size(82, 32);
            this.sizeLabel.TabIndex = 6;
            this.sizeLabel.Text = "100KB";
            this.sizeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sizeTitleLabel
            // 
            this.sizeTitleLabel.AutoSize = true;
            this.sizeTitleLabel.Location = new System.Drawing.Point(24, 176);
            this.sizeTitleLabel.Name = "sizeTitleLabel";
            this.sizeTitleLabel.Size = new System.Drawing.Size(76, 32);
            this.sizeTitleLabel.TabIndex = 5;
            this.sizeTitleLabel.Text = "サイズ:";
            this.sizeTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // placeLabel
            // 
            this.placeLabel.AutoSize = true;
            this.placeLabel.Location = new System.Drawing.Point(224, 224);
            this.placeLabel.Name = "placeLabel";
            this.placeLabel.Size = new System.Drawing.Size(128, 32);
            this.placeLabel.TabIndex = 8;
            this.placeLabel.Text = "AmazonS3";
            this.placeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // placeTitleLabel
            // 
            this.placeTitleLabel.AutoSize = true;
            this.placeTitleLabel.Location = new System.Drawing.Point(24, 224);
            this.placeTitleLabel.Name = "placeTitleLabel";
            this.placeTitleLabel.Size = new System.Drawing.Size(156, 32);
            this.placeTitleLabel.TabIndex = 7;
            this.placeTitleLabel.Text = "ファイルの場所:";
            this.placeTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // aclBorderGroupBox
            // 
            this.aclBorderGroupBox.Location = new System.Drawing.Point(20, 264);
            this.aclBorderGroupBox.Name = "aclBorderGroupBox";
            this.aclBorderGroupBox.Size = new System.Drawing.Size(600, 16);
            this.aclBorderGroupBox.TabIndex = 9;
            this.aclBorderGroupBox.TabStop = false;
            // 
            // aclTitleLabel
            // 
            this.aclTitleLabel.AutoSize = true;
            this.aclTitleLabel.Location = new System.Drawing.Point(20, 296);
            this.aclTitleLabel.Name = "aclTitleLabel";
            this.aclTitleLabel.Size = new System.Drawing.Size(104, 32);
            this.aclTitleLabel.TabIndex = 10;
            this.aclTitleLabel.Text = "ACL設定";
            this.aclTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // aclGroupBox
            // 
            this.aclGroupBox.Controls.Add(this.aclPublicRadioButton);
            this.aclGroupBox.Controls.Add(this.aclPrivateRadioButton);
            this.aclGroupBox.Location = new System.Drawing.Point(24, 336);
            this.aclGroupBox.Name = "aclGroupBox";
            this.aclGroupBox.Size = new System.Drawing.Size(600, 144);
            this.aclGroupBox.TabIndex = 11;
            this.aclGroupBox.TabStop = false;
            // 
            // aclPublicRadioButton
            // 
            this.aclPublicRadioButton.AutoSize = true;
            this.aclPublicRadioButton.Location = new System.Drawing.Point(24, 88);
            this.aclPublicRadioButton.Name = "aclPublicRadioButton";
            this.aclPublicRadioButton.Size = new System.Drawing.Size(202, 36);
            this.aclPublicRadioButton.TabIndex = 1;
            this.aclPublicRadioButton.TabStop = true;
            this.aclPublicRadioButton.Text = "パブリックファイル";
            this.aclPublicRadioButton.UseVisualStyleBackColor = true;
            // 
            // aclPrivateRadioButton
            // 
            this.aclPrivateRadioButton.AutoSize = true;
            this.aclPrivateRadioButton.Location = new System.Drawing.Point(24, 32);
            this.aclPrivateRadioButton.Name = "aclPrivateRadioButton";
            this.aclPrivateRadioButton.Size = new System.Drawing.Size(218, 36);
            this.aclPrivateRadioButton.TabIndex = 0;
            this.aclPrivateRadioButton.TabStop = true;
            this.aclPrivateRadioButton.Text = "プライベートファイル";
            this.aclPrivateRadioButton.UseVisualStyleBackColor = true;
            // 
            // aclApplyButton
            // 
            this.aclApplyButton.Location = new System.Drawing.Point(462, 504);
            this.aclApplyButton.Name = "aclApplyButton";
            this.aclApplyButton.Size = new System.Drawing.Size(160, 48);
            this.aclApplyButton.TabIndex = 1;
            this.aclApplyButton.Text = "適用";
            this.aclApplyButton.UseVisualStyleBackColor = true;
            this.aclApplyButton.Click += new System.EventHandler(this.aclApplyButton_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Location = new System.Drawing.Point(24, 560);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(600, 16);
            this.groupBox4.TabIndex = 13;
            this.groupBox4.TabStop = false;
            // 
            // webURLLabel
            // 
            this.webURLLabel.AutoSize = true;
            this.webURLLabel.Location = new System.Drawing.Point(24, 592);
            this.webURLLabel.Name = "webURLLabel";
            this.webURLLabel.Size = new System.Drawing.Size(104, 32);
            this.webURLLabel.TabIndex = 14;
            this.webURLLabel.Text = "WebURL";
            this.webURLLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // webURLGroupBox
            // 
            this.webURLGroupBox.Controls.Add(this.webURLHttpRadioButton);
            this.webURLGroupBox.Controls.Add(this.webURLHttpsRadioButton);
            this.webURLGroupBox.Location = new System.Drawing.Point(24, 632);
            this.webURLGroupBox.Name = "webURLGroupBox";
            this.webURLGroupBox.Size = new System.Drawing.Size(280, 72);
            this.webURLGroupBox.TabIndex = 15;
            this.webURLGroupBox.TabStop = false;
            // 
            // webURLHttpRadioButton
            // 
            this.webURLHttpRadioButton.AutoSize = true;
            this.webURLHttpRadioButton.Location = new System.Drawing.Point(144, 24);
            this.webURLHttpRadioButton.Name = "webURLHttpRadioButton";
            this.webURLHttpRadioButton.Size = new System.Drawing.Size(90, 36);
            this.webURLHttpRadioButton.TabIndex = 1;
            this.webURLHttpRadioButton.TabStop = true;
            this.webURLHttpRadioButton.Text = "http";
            this.webURLHttpRadioButton.UseVisualStyleBackColor = true;
            this.webURLHttpRadioButton.CheckedChanged += new System.EventHandler(this.webURLHttpRadioButton_CheckedChanged);
            // 
            // webURLHttpsRadioButton
            // 
            this.webURLHttpsRadioButton.AutoSize = true;
            this.webURLHttpsRadioButton.Location = new System.Drawing.Point(16, 24);
            this.webURLHttpsRadioButton.Name = "webURLHttpsRadioButton";
            this.webURLHttpsRadioButton.Size = new System.Drawing.Size(100, 36);
            this.webURLHttpsRadioButton.TabIndex = 0;
            this.webURLHttpsRadioButton.TabStop = true;
            this.webURLHttpsRadioButton.Text = "https";
            this.webURLHttpsRadioButton.UseVisualStyleBackColor = true;
            this.webURLHttpsRadioButton.CheckedChanged += new System.EventHandler(this.webURLHttpsRadioButton_CheckedChanged);
            // 
            // copyWebURLButton
            // 
            this.copyWebURLButton.Location = new System.Drawing.Point(368, 912);
            this.copyWebURLButton.Name = "copyWebURLButton";
            this.copyWebURLButton.Size = new System.Drawing.Size(256, 46);
            this.copyWebURLButton.TabIndex = 17;
            this.copyWebURLButton.Text = "WebURLをコピー";
            this.copyWebURLButton.UseVisualStyleBackColor = true;
            this.copyWebURLButton.Click += new System.EventHandler(this.copyWebURLButton_Click);
            // 
            // webURLTextBoxPanel
            // 
            this.webURLTextBoxPanel.Controls.Add(this.webURLTextBox);
            this.webURLTextBoxPanel.Location = new System.Drawing.Point(24, 728);
            this.webURLTextBoxPanel.Name = "webURLTextBoxPanel";
            this.webURLTextBoxPanel.Size = new System.Drawing.Size(600, 160);
            this.webURLTextBoxPanel.TabIndex = 16;
            // 
            // webURLTextBox
            // 
            this.webURLTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webURLTextBox.Location = new System.Drawing.Point(0, 0);
            this.webURLTextBox.Multiline = true;
            this.webURLTextBox.Name = "webURLTextBox";
            this.webURLTextBox.ReadOnly = true;
            this.webURLTextBox.ShortcutsEnabled = false;
            this.webURLTextBox.Size = new System.Drawing.Size(600, 160);
            this.webURLTextBox.TabIndex = 0;
            this.webURLTextBox.Text = "http://s3-ap-northeast-1.amazonaws.com/sample-bucket/sample.mp4";
            // 
            // bottomRightSpacerPanel
            // 
            this.bottomRightSpacerPanel.Location = new System.Drawing.Point(624, 958);
            this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
            this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
            this.bottomRightSpacerPanel.TabIndex = 19;
            // 
            // FileInformationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(648, 982);
            this.Controls.Add(this.bottomRightSpacerPanel);
            this.Controls.Add(this.webURLTextBoxPanel);
            this.Controls.Add(this.copyWebURLButton);
            this.Controls.Add(this.webURLGroupBox);
            this.Controls.Add(this.webURLLabel);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.aclApplyButton);
            this.Controls.Add(this.aclGroupBox);
            this.Controls.Add(this.aclTitleLabel);
            this.Controls.Add(this.aclBorderGroupBox);
            this.Controls.Add(this.placeLabel);
            this.Controls.Add(this.placeTitleLabel);
            this.Controls.Add(this.sizeLabel);
            this.Controls.Add(this.sizeTitleLabel);
            this.Controls.Add(this.typeLabel);
            this.Controls.Add(this.typeTitleLabel);
            this.Controls.Add(this.fileInfoGroupBox);
            this.Controls.Add(this.fileNameLabel);
            this.Controls.Add(this.iconPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileInformationForm";
            this.Text = "FileInformationForm";
            this.aclGroupBox.ResumeLayout(false);
            this.aclGroupBox.PerformLayout();
            this.webURLGroupBox.ResumeLayout(false);
            this.webURLGroupBox.PerformLayout();
            this.webURLTextBoxPanel.ResumeLayout(false);
            this.webURLTextBoxPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private Panel iconPanel;
        private Label fileNameLabel;
        private GroupBox fileInfoGroupBox;
        private Label typeTitleLabel;
        private Label typeLabel;
        private Label sizeLabel;
        private Label sizeTitleLabel;
        private Label placeLabel;
        private Label placeTitleLabel;
        private GroupBox aclBorderGroupBox;
        private Label aclTitleLabel;
        private GroupBox aclGroupBox;
        private RadioButton aclPublicRadioButton;
        private RadioButton aclPrivateRadioButton;
        private Button aclApplyButton;
        private GroupBox groupBox4;
        private Label webURLLabel;
        private GroupBox webURLGroupBox;
        private RadioButton webURLHttpRadioButton;
        private RadioButton webURLHttpsRadioButton;
        private Button copyWebURLButton;
        private System.Windows.Forms.Panel webURLTextBoxPanel;
        private TextBox webURLTextBox;
        private System.Windows.Forms.Panel bottomRightSpacerPanel;
    }
}
