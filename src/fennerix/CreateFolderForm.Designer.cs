using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
    partial class CreateFolderForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージリソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            this.folderNameTextBox = new System.Windows.Forms.TextBox();
            this.folderNameLabel = new System.Windows.Forms.Label();
            this.optionsPanel = new System.Windows.Forms.Panel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.bottomRightSpacerPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // folderNameTextBox
            // 
            this.folderNameTextBox.Location = new System.Drawing.Point(208, 24);
            this.folderNameTextBox.Margin = new System.Windows.Forms.Padding(8);
            this.folderNameTextBox.Name = "folderNameTextBox";
            this.folderNameTextBox.Size = new System.Drawing.Size(600, 39);
            this.folderNameTextBox.TabIndex = 1;
            this.folderNameTextBox.TextChanged += new System.EventHandler(this.folderNameTextBox_TextChanged);
            // 
            // folderNameLabel
            // 
            this.folderNameLabel.AutoSize = true;
            this.folderNameLabel.Location = new System.Drawing.Point(24, 24);
            this.folderNameLabel.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.folderNameLabel.Name = "folderNameLabel";
            this.folderNameLabel.Size = new System.Drawing.Size(115, 32);
            this.folderNameLabel.TabIndex = 0;
            this.folderNameLabel.Text = "フォルダ名:";
            this.folderNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // optionsPanel
            // 
            this.optionsPanel.Location = new System.Drawing.Point(24, 96);
            this.optionsPanel.Name = "optionsPanel";
            this.optionsPanel.Size = new System.Drawing.Size(790, 18);
            this.optionsPanel.TabIndex = 2;
            this.optionsPanel.Visible = false;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(472, 96);
            this.okButton.Margin = new System.Windows.Forms.Padding(8);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(160, 48);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(648, 96);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(8);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(160, 48);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "キャンセル";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // bottomRightSpacerPanel
            // 
            this.bottomRightSpacerPanel.Location = new System.Drawing.Point(808, 144);
            this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
            this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
            this.bottomRightSpacerPanel.TabIndex = 5;
            // 
            // CreateFolderForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(832, 168);
            this.Controls.Add(this.bottomRightSpacerPanel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.optionsPanel);
            this.Controls.Add(this.folderNameTextBox);
            this.Controls.Add(this.folderNameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateFolderForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "フォルダの作成";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private Label folderNameLabel;
        private TextBox folderNameTextBox;
        private System.Windows.Forms.Panel optionsPanel;
        private Button okButton;
        private Button cancelButton;
        private System.Windows.Forms.Panel bottomRightSpacerPanel;
    }
}
