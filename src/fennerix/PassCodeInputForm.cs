/*
 * Checks a typed pass code through a delegate the caller supplies, so the form holds no pass code
 * of its own and the caller's check alone decides acceptance. Each OK click runs the check again,
 * so the user can retry until it passes or Cancel is chosen.
 */
using System;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// Asks for an account's current pass code. OK closes the form only when the check accepts the
    /// typed pass code; a wrong one is cleared and reported in the form, which stays open.
    /// </summary>
    internal class PassCodeInputForm : Form
    {
        private readonly Func<string, bool> m_check;

        private System.ComponentModel.IContainer components = null;
        private Label titleLabel;
        private Label passCodeLabel;
        private TextBox passCodeTextBox;
        private Label errorLabel;
        private Button okButton;
        private Button cancelButton;

        public PassCodeInputForm(Func<string, bool> check)
        {
            InitializeComponent();
            m_check = check;
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            var sm = StringManager.Instance;
            // The window title and the field label use the same string; the label only adds a
            // colon.
            Text = sm.Get(StringID.accountEditPassCodeTitle0);
            titleLabel.Text = sm.Get(StringID.accountEditPassCodeInputTitle);
            passCodeLabel.Text = sm.Get(StringID.accountEditPassCodeTitle0) + ":";
            errorLabel.Text = sm.Get(StringID.errorMessageInvalidPassCode);
            okButton.Text = sm.Get(StringID.okButtonTitle);
            cancelButton.Text = sm.Get(StringID.cancelButtonTitle);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The box text goes to the check exactly as typed, including an empty string, because
            // OK is never disabled in this form.
            if (m_check(passCodeTextBox.Text))
            {
                CloseModal(DialogResult.OK);
                return;
            }
            // Clearing and refocusing the box lets the next attempt be typed at once, and the
            // error label stays visible during that retry.
            passCodeTextBox.Text = "";
            errorLabel.Visible = true;
            passCodeTextBox.Focus();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            CloseModal(DialogResult.Cancel);
        }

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
            titleLabel = new Label();
            passCodeLabel = new Label();
            passCodeTextBox = new TextBox();
            errorLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            titleLabel.Location = new System.Drawing.Point(24, 24);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new System.Drawing.Size(752, 40);
            titleLabel.TabIndex = 0;
            passCodeLabel.Location = new System.Drawing.Point(24, 80);
            passCodeLabel.Name = "passCodeLabel";
            passCodeLabel.Size = new System.Drawing.Size(200, 40);
            passCodeLabel.TabIndex = 1;
            passCodeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            passCodeTextBox.Location = new System.Drawing.Point(240, 80);
            passCodeTextBox.Name = "passCodeTextBox";
            passCodeTextBox.PasswordChar = '*';
            passCodeTextBox.Size = new System.Drawing.Size(536, 31);
            passCodeTextBox.TabIndex = 2;
            errorLabel.ForeColor = System.Drawing.Color.Red;
            errorLabel.Location = new System.Drawing.Point(240, 128);
            errorLabel.Name = "errorLabel";
            errorLabel.Size = new System.Drawing.Size(536, 40);
            errorLabel.TabIndex = 3;
            errorLabel.Visible = false;
            okButton.Location = new System.Drawing.Point(440, 184);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(160, 48);
            okButton.TabIndex = 4;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(okButton_Click);
            cancelButton.Location = new System.Drawing.Point(616, 184);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(160, 48);
            cancelButton.TabIndex = 5;
            cancelButton.Text = "キャンセル";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(cancelButton_Click);
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(800, 256);
            Controls.Add(titleLabel);
            Controls.Add(passCodeLabel);
            Controls.Add(passCodeTextBox);
            Controls.Add(errorLabel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PassCodeInputForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
