/*
 * Takes a new pass code typed twice into masked boxes and hands it back through PassCode once the
 * dialog closes. Only edits to the first box rerun UpdateControls, so OK follows whether that box
 * is empty. Whether the two boxes match is tested only when OK is clicked.
 */
using System;
using System.Windows.Forms;
using Lib;

namespace fennerix
{
    /// <summary>
    /// Sets a new pass code for an account. OK (pass code typed twice alike) closes with OK and
    /// PassCode holds the new pass code; the disable button closes with Ignore to clear it; Cancel
    /// keeps the current one.
    /// </summary>
    internal class PassCodeEditForm : Form
    {
        private readonly Account m_account;
        private ImageSetLabel m_imageSetLabel;

        private System.ComponentModel.IContainer components = null;
        private Panel imagePanel;
        private Label titleLabel;
        private Label passCodeLabel;
        private TextBox passCodeTextBox;
        private Label reenterLabel;
        private TextBox reenterTextBox;
        private Label errorLabel;
        private Button noUseButton;
        private Button okButton;
        private Button cancelButton;

        public PassCodeEditForm(Account account, ImageSet image)
        {
            InitializeComponent();
            // Set before ApplyLanguage, which reads the account name for the window title.
            // InitializeComponent has to run first, because ApplyLanguage and UpdateControls both
            // use controls it creates.
            m_account = account;
            // Passed as a lambda rather than a value, so the scale is read each time the lambda is
            // invoked instead of being fixed here.
            m_imageSetLabel = new ImageSetLabel(imagePanel, image, () => CurrentDpiScale());
            ApplyLanguage();
            UpdateControls();
        }

        public string PassCode
        {
            // After OK both boxes hold the same text, so returning the first box is enough.
            get { return passCodeTextBox.Text; }
        }

        public void ApplyLanguage()
        {
            var sm = StringManager.Instance;
            Text = sm.Get(StringID.accountEditPassCodeEditTitle2, new StringMap { { "@ACCOUNT", m_account.Name } });
            titleLabel.Text = sm.Get(StringID.accountEditPassCodeEditTitle);
            passCodeLabel.Text = sm.Get(StringID.accountEditPassCodeTitle0) + ":";
            reenterLabel.Text = sm.Get(StringID.accountEditPassCodeTitle1) + ":";
            errorLabel.Text = sm.Get(StringID.errorMessageMismatchPassCode);
            noUseButton.Text = sm.Get(StringID.accountEditNoUsePassCodeButtonTitle);
            okButton.Text = sm.Get(StringID.okButtonTitle);
            cancelButton.Text = sm.Get(StringID.cancelButtonTitle);
        }

        private void passCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // This is an ordinal, case-sensitive comparison: "abc" and "ABC" differ, and an empty
            // second box never matches a non-empty first. Either case shows the error and leaves
            // the form open.
            if (passCodeTextBox.Text != reenterTextBox.Text)
            {
                errorLabel.Visible = true;
                return;
            }
            CloseModal(DialogResult.OK);
        }

        private void noUseButton_Click(object sender, EventArgs e)
        {
            CloseModal(DialogResult.Ignore);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            CloseModal(DialogResult.Cancel);
        }

        /// <summary>
        /// An empty pass code is set through the disable button, not OK.
        /// </summary>
        private void UpdateControls()
        {
            // The boxes start empty, so OK starts disabled. One typed character enables it, and
            // deleting that character disables it again.
            okButton.Enabled = passCodeTextBox.Text.Length != 0;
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
            imagePanel = new Panel();
            titleLabel = new Label();
            passCodeLabel = new Label();
            passCodeTextBox = new TextBox();
            reenterLabel = new Label();
            reenterTextBox = new TextBox();
            errorLabel = new Label();
            noUseButton = new Button();
            okButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            imagePanel.Location = new System.Drawing.Point(24, 24);
            imagePanel.Name = "imagePanel";
            imagePanel.Size = new System.Drawing.Size(80, 80);
            imagePanel.TabIndex = 0;
            titleLabel.Location = new System.Drawing.Point(120, 24);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new System.Drawing.Size(656, 80);
            titleLabel.TabIndex = 1;
            titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            passCodeLabel.Location = new System.Drawing.Point(24, 128);
            passCodeLabel.Name = "passCodeLabel";
            passCodeLabel.Size = new System.Drawing.Size(200, 40);
            passCodeLabel.TabIndex = 2;
            passCodeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            passCodeTextBox.Location = new System.Drawing.Point(240, 128);
            passCodeTextBox.Name = "passCodeTextBox";
            passCodeTextBox.PasswordChar = '*';
            passCodeTextBox.Size = new System.Drawing.Size(536, 31);
            passCodeTextBox.TabIndex = 3;
            passCodeTextBox.TextChanged += new EventHandler(passCodeTextBox_TextChanged);
            reenterLabel.Location = new System.Drawing.Point(24, 184);
            reenterLabel.Name = "reenterLabel";
            reenterLabel.Size = new System.Drawing.Size(200, 40);
            reenterLabel.TabIndex = 4;
            reenterLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            reenterTextBox.Location = new System.Drawing.Point(240, 184);
            reenterTextBox.Name = "reenterTextBox";
            reenterTextBox.PasswordChar = '*';
            reenterTextBox.Size = new System.Drawing.Size(536, 31);
            reenterTextBox.TabIndex = 5;
            errorLabel.ForeColor = System.Drawing.Color.Red;
            errorLabel.Location = new System.Drawing.Point(240, 232);
            errorLabel.Name = "errorLabel";
            errorLabel.Size = new System.Drawing.Size(536, 40);
            errorLabel.TabIndex = 6;
            errorLabel.Visible = false;
            noUseButton.Location = new System.Drawing.Point(24, 288);
            noUseButton.Name = "noUseButton";
            noUseButton.Size = new System.Drawing.Size(240, 48);
            noUseButton.TabIndex = 7;
            noUseButton.UseVisualStyleBackColor = true;
            noUseButton.Click += new EventHandler(noUseButton_Click);
            okButton.Location = new System.Drawing.Point(440, 288);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(160, 48);
            okButton.TabIndex = 8;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(okButton_Click);
            cancelButton.Location = new System.Drawing.Point(616, 288);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(160, 48);
            cancelButton.TabIndex = 9;
            cancelButton.Text = "キャンセル";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(cancelButton_Click);
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(800, 360);
            Controls.Add(imagePanel);
            Controls.Add(titleLabel);
            Controls.Add(passCodeLabel);
            Controls.Add(passCodeTextBox);
            Controls.Add(reenterLabel);
            Controls.Add(reenterTextBox);
            Controls.Add(errorLabel);
            Controls.Add(noUseButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PassCodeEditForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
