using System.Windows.Forms;

namespace fennerix
{
    partial class RenameForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.currentNameLabel = new System.Windows.Forms.Label();
            this.currentNameTextBox = new System.Windows.Forms.TextBox();
            this.newNameLabel = new System.Windows.Forms.Label();
            this.newNameTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.bottomRightSpacerPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // currentNameLabel
            // 
            this.currentNameLabel.AutoSize = true;
            this.currentNameLabel.Location = new System.Drawing.Point(24, 24);
            this.currentNameLabel.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.currentNameLabel.Name = "currentNameLabel";
            this.currentNameLabel.Size = new System.Drawing.Size(115, 32);
            this.currentNameLabel.TabIndex = 0;
            this.currentNameLabel.Text = "現在の名前:";
            this.currentNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // currentNameTextBox
            // 
            this.currentNameTextBox.Location = new System.Drawing.Point(208, 24);
            this.currentNameTextBox.Margin = new System.Windows.Forms.Padding(8);
            this.currentNameTextBox.Name = "currentNameTextBox";
            this.currentNameTextBox.ReadOnly = true;
            this.currentNameTextBox.Size = new System.Drawing.Size(600, 39);
            this.currentNameTextBox.TabIndex = 1;
            this.currentNameTextBox.TabStop = false;
            // 
            // newNameLabel
            // 
            this.newNameLabel.AutoSize = true;
            this.newNameLabel.Location = new System.Drawing.Point(24, 80);
            this.newNameLabel.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.newNameLabel.Name = "newNameLabel";
            this.newNameLabel.Size = new System.Drawing.Size(115, 32);
            this.newNameLabel.TabIndex = 2;
            this.newNameLabel.Text = "新しい名前:";
            this.newNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // newNameTextBox
            // 
            this.newNameTextBox.Location = new System.Drawing.Point(208, 80);
            this.newNameTextBox.Margin = new System.Windows.Forms.Padding(8);
            this.newNameTextBox.Name = "newNameTextBox";
            this.newNameTextBox.Size = new System.Drawing.Size(600, 39);
            this.newNameTextBox.TabIndex = 3;
            this.newNameTextBox.TextChanged += new System.EventHandler(this.newNameTextBox_TextChanged);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(472, 144);
            this.okButton.Margin = new System.Windows.Forms.Padding(8);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(160, 48);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(648, 144);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(8);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(160, 48);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "キャンセル";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // bottomRightSpacerPanel
            // 
            this.bottomRightSpacerPanel.Location = new System.Drawing.Point(808, 192);
            this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
            this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
            this.bottomRightSpacerPanel.TabIndex = 6;
            // 
            // RenameForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(832, 216);
            this.Controls.Add(this.bottomRightSpacerPanel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.newNameTextBox);
            this.Controls.Add(this.newNameLabel);
            this.Controls.Add(this.currentNameTextBox);
            this.Controls.Add(this.currentNameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RenameForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "名前の変更";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Label currentNameLabel;
        private TextBox currentNameTextBox;
        private Label newNameLabel;
        private TextBox newNameTextBox;
        private Button okButton;
        private Button cancelButton;
        private System.Windows.Forms.Panel bottomRightSpacerPanel;
    }
}
