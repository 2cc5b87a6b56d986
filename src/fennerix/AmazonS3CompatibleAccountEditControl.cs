/*
 * Provides the editing form for an account on an S3-compatible storage service. It fills the text
 * boxes and the signature-version radio pair either from a copy of the given account or with
 * blanks. Save stays enabled only while the endpoint, access key and secret key are all non-empty.
 * Clicking Save validates the endpoint and builds a new account from the fields. Saving,
 * cancelling, passcode editing, alerts and the account ID all go through the base
 * AccountEditControl.
 */
using Lib;

namespace fennerix {
    internal class AmazonS3CompatibleAccountEditControl : AccountEditControl {
        /// <summary>
        /// Copy rebuilt from the edited account's config, so typing in the fields never changes the
        /// caller's object. It stays null when a new account is being created.
        /// </summary>
        private AmazonS3CompatibleAccount m_editAccount;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton signatureV4RadioButton;
        private System.Windows.Forms.GroupBox schemeGroupBox;
        private System.Windows.Forms.RadioButton signatureV2RadioButton;
        private System.Windows.Forms.Label signatureLabel;
        private System.Windows.Forms.TextBox endPointTextBox;
        private System.Windows.Forms.Label initialFolderLabel;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label idLabel;
        private System.Windows.Forms.Label endPointLabel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button passcodeButton;
        private System.Windows.Forms.TextBox initialFolderTextBox;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.TextBox idTextBox;
        private System.Windows.Forms.Panel imagePanel;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Panel bottomRightSpacerPanel;

        /// <summary>
        /// ApplyLanguage must run after InitializeComponent because it writes into labels that the
        /// designer code creates.
        /// </summary>
        public AmazonS3CompatibleAccountEditControl(AccountEditControlAccessor accessor, AmazonS3CompatibleAccount editAccount) : base(accessor, editAccount) {
            InitializeComponent();
            InitializeImage(imagePanel, ImageManager.Instance.Get(ImageID.AmazonS3CompatibleAccount));
            ApplyLanguage();

            // The designer fills the text boxes with placeholder words such as "Endpoint" and
            // "Password", so they are cleared here. Otherwise Save would start enabled with bogus
            // values.
            if (editAccount == null) {
                endPointTextBox.Text = "";
                idTextBox.Text = "";
                passwordTextBox.Text = "";
                nameTextBox.Text = "";
                initialFolderTextBox.Text = "";
                signatureV4RadioButton.Checked = true;
            }
            else {
                m_editAccount = new AmazonS3CompatibleAccount(editAccount.ToConfig());
                endPointTextBox.Text = m_editAccount.EndPoint;
                idTextBox.Text = m_editAccount.AccessKey;
                // A null decode result becomes empty, which keeps Save disabled until a secret key
                // is typed.
                passwordTextBox.Text = EncodeDecodePassword.Decode(m_editAccount.EncodedSecretAccessKey) ?? "";
                nameTextBox.Text = m_editAccount.AccountName;
                initialFolderTextBox.Text = m_editAccount.InitialPath;
                // Any stored version other than 4 leaves V4 unchecked, so a stored 2 or 0 both end
                // up selecting V2.
                signatureV4RadioButton.Checked = m_editAccount.SignatureVersion == 4;
            }
            // Setting V4 to false does not check V2 by itself, so V2 is set explicitly to keep
            // exactly one button checked.
            signatureV2RadioButton.Checked = !signatureV4RadioButton.Checked;
            // Sets Save's enabled state from the final field values once loading is done.
            updateControls();
        }

        /// <summary>
        /// Builds only the controls, with no image, language strings or field values.
        /// </summary>
        private AmazonS3CompatibleAccountEditControl() {
            InitializeComponent();
        }

        public override void ApplyLanguage() {
            base.ApplyLanguage();

            var manager = StringManager.Instance;
            // The base class's AccountName is substituted for the @ACCOUNT token in the title
            // string.
            titleLabel.Text = manager.Get(
                StringID.accountEditTitle,
                new StringMap { { "@ACCOUNT", AccountName } }
            );
            nameLabel.Text = manager.Get(StringID.accountEditNicknameTitle) + ":";
            endPointLabel.Text = manager.Get(StringID.accountEditEndPointTitle) + ":";
            idLabel.Text = manager.Get(StringID.accountEditAccessKeyIDTitle) + ":";
            passwordLabel.Text = manager.Get(StringID.accountEditSecretAccessKeyTitle) + ":";
            initialFolderLabel.Text = manager.Get(StringID.accountEditInitialPathTitle) + ":";
            signatureLabel.Text = manager.Get(StringID.accountEditSignVersionTitle);
            passcodeButton.Text = manager.Get(StringID.accountEditPassCodeButtonTitle);
            saveButton.Text = manager.Get(StringID.saveButtonTitle);
            cancelButton.Text = manager.Get(StringID.cancelButtonTitle);
        }

        protected override Account CreateTempAccount(string id) {
            return new AmazonS3CompatibleAccount(id);
        }

        protected override void OnLoad(System.EventArgs e) {
            base.OnLoad(e);
            // Focus starts on the nickname field, even though Save does not require it.
            ActiveControl = nameTextBox;
        }

        /// <summary>
        /// Each text handler only recomputes Save's enabled state, including those for fields the
        /// check ignores.
        /// </summary>
        private void endpointTextBox_TextChanged(object sender, System.EventArgs e) {
            updateControls();
        }

        private void idTextBox_TextChanged(object sender, System.EventArgs e) {
            updateControls();
        }

        private void passwordTextBox_TextChanged(object sender, System.EventArgs e) {
            updateControls();
        }

        private void nameTextBox_TextChanged(object sender, System.EventArgs e) {
            updateControls();
        }

        private void initialFolderTextBox_TextChanged(object sender, System.EventArgs e) {
            updateControls();
        }

        private void passcodeButton_Click(object sender, System.EventArgs e) {
            EditPassCode();
        }

        private void saveButton_Click(object sender, System.EventArgs e) {
            var endPoint = endPointTextBox.Text;
            // The endpoint is checked only here. On failure an alert is shown, the form stays open
            // and nothing is saved.
            if (!LibS3.S3URL.IsValid(endPoint)) {
                Alert(
                    StringManager.Instance.Get(
                        StringID.errorMessageRequiresEndpointScheme
                    )
                );
                return;
            }

            // A fresh account is built under AccountID instead of modifying m_editAccount. A
            // checked V4 button gives version 4; anything else gives 2.
            var account = new AmazonS3CompatibleAccount(AccountID) {
                EndPoint = endPoint,
                SignatureVersion = signatureV4RadioButton.Checked ? 4 : 2,
                AccessKey = idTextBox.Text,
                EncodedSecretAccessKey = EncodeDecodePassword.Encode(passwordTextBox.Text) ?? "",
                AccountName = nameTextBox.Text,
                InitialPath = initialFolderTextBox.Text,
            };
            // Without a newly set passcode, an edited account keeps its stored passcode and a new
            // one keeps the passcode its constructor gave it.
            account.EncodedPassCode = m_newEncodedPassCode ?? m_editAccount?.EncodedPassCode ?? account.EncodedPassCode;
            Save(account);
        }

        private void cancelButton_Click(object sender, System.EventArgs e) {
            Cancel();
        }

        private void updateControls() {
            // The nickname and initial folder may be empty. For example, an endpoint, access key
            // and secret key with no nickname still enable Save.
            saveButton.Enabled = 
                !string.IsNullOrEmpty(endPointTextBox.Text) &&
                !string.IsNullOrEmpty(idTextBox.Text) &&
                !string.IsNullOrEmpty(passwordTextBox.Text);
        }

        protected override void Dispose(bool disposing) {
            // The components container is released only on an explicit dispose, not from a
            // finalizer.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Designer layout. The Click and TextChanged handlers are attached here, and the
        /// constructor later replaces the placeholder texts.
        /// </summary>
        private void InitializeComponent() {
			this.signatureV4RadioButton = new System.Windows.Forms.RadioButton();
			this.schemeGroupBox = new System.Windows.Forms.GroupBox();
			this.signatureLabel = new System.Windows.Forms.Label();
			this.signatureV2RadioButton = new System.Windows.Forms.RadioButton();
			this.endPointTextBox = new System.Windows.Forms.TextBox();
			this.initialFolderLabel = new System.Windows.Forms.Label();
			this.nameLabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.idLabel = new System.Windows.Forms.Label();
			this.endPointLabel = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.saveButton = new System.Windows.Forms.Button();
			this.passcodeButton = new System.Windows.Forms.Button();
			this.initialFolderTextBox = new System.Windows.Forms.TextBox();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.titleLabel = new System.Windows.Forms.Label();
			this.idTextBox = new System.Windows.Forms.TextBox();
			this.imagePanel = new System.Windows.Forms.Panel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.bottomRightSpacerPanel = new System.Windows.Forms.Panel();
			this.schemeGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// signatureV4RadioButton
			// 
			this.signatureV4RadioButton.AutoSize = true;
			this.signatureV4RadioButton.Location = new System.Drawing.Point(256, 24);
			this.signatureV4RadioButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.signatureV4RadioButton.Name = "signatureV4RadioButton";
			this.signatureV4RadioButton.Size = new System.Drawing.Size(53, 28);
			this.signatureV4RadioButton.TabIndex = 1;
			this.signatureV4RadioButton.TabStop = true;
			this.signatureV4RadioButton.Text = "4";
			this.signatureV4RadioButton.UseVisualStyleBackColor = true;
			// 
			// schemeGroupBox
			// 
			this.schemeGroupBox.Controls.Add(this.signatureLabel);
			this.schemeGroupBox.Controls.Add(this.signatureV2RadioButton);
			this.schemeGroupBox.Controls.Add(this.signatureV4RadioButton);
			this.schemeGroupBox.Location = new System.Drawing.Point(640, 268);
			this.schemeGroupBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.schemeGroupBox.Name = "schemeGroupBox";
			this.schemeGroupBox.Padding = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.schemeGroupBox.Size = new System.Drawing.Size(432, 72);
			this.schemeGroupBox.TabIndex = 7;
			this.schemeGroupBox.TabStop = false;
			// 
			// signatureLabel
			// 
			this.signatureLabel.AutoSize = true;
			this.signatureLabel.Location = new System.Drawing.Point(16, 24);
			this.signatureLabel.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
			this.signatureLabel.Name = "signatureLabel";
			this.signatureLabel.Size = new System.Drawing.Size(185, 24);
			this.signatureLabel.TabIndex = 0;
			this.signatureLabel.Text = "Signature Version";
			this.signatureLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// signatureV2RadioButton
			// 
			this.signatureV2RadioButton.AutoSize = true;
			this.signatureV2RadioButton.Location = new System.Drawing.Point(336, 24);
			this.signatureV2RadioButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.signatureV2RadioButton.Name = "signatureV2RadioButton";
			this.signatureV2RadioButton.Size = new System.Drawing.Size(53, 28);
			this.signatureV2RadioButton.TabIndex = 2;
			this.signatureV2RadioButton.TabStop = true;
			this.signatureV2RadioButton.Text = "2";
			this.signatureV2RadioButton.UseVisualStyleBackColor = true;
			// 
			// endPointTextBox
			// 
			this.endPointTextBox.Location = new System.Drawing.Point(280, 208);
			this.endPointTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.endPointTextBox.Name = "endPointTextBox";
			this.endPointTextBox.Size = new System.Drawing.Size(792, 31);
			this.endPointTextBox.TabIndex = 6;
			this.endPointTextBox.Text = "Endpoint";
			this.endPointTextBox.TextChanged += new System.EventHandler(this.endpointTextBox_TextChanged);
			// 
			// initialFolderLabel
			// 
			this.initialFolderLabel.Location = new System.Drawing.Point(0, 488);
			this.initialFolderLabel.Name = "initialFolderLabel";
			this.initialFolderLabel.Size = new System.Drawing.Size(264, 40);
			this.initialFolderLabel.TabIndex = 12;
			this.initialFolderLabel.Text = "初期フォルダ:";
			this.initialFolderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(24, 144);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(240, 40);
			this.nameLabel.TabIndex = 3;
			this.nameLabel.Text = "名前表示:";
			this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(24, 424);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(240, 40);
			this.passwordLabel.TabIndex = 10;
			this.passwordLabel.Text = "シークレットキー:";
			this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// idLabel
			// 
			this.idLabel.Location = new System.Drawing.Point(24, 360);
			this.idLabel.Name = "idLabel";
			this.idLabel.Size = new System.Drawing.Size(240, 40);
			this.idLabel.TabIndex = 8;
			this.idLabel.Text = "アクセスキー:";
			this.idLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// endPointLabel
			// 
			this.endPointLabel.Location = new System.Drawing.Point(24, 208);
			this.endPointLabel.Name = "endPointLabel";
			this.endPointLabel.Size = new System.Drawing.Size(240, 40);
			this.endPointLabel.TabIndex = 5;
			this.endPointLabel.Text = "エンドポイント:";
			this.endPointLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(24, 112);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(1048, 13);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(24, 616);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(1048, 13);
			this.groupBox2.TabIndex = 15;
			this.groupBox2.TabStop = false;
			// 
			// saveButton
			// 
			this.saveButton.Location = new System.Drawing.Point(736, 648);
			this.saveButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(160, 48);
			this.saveButton.TabIndex = 16;
			this.saveButton.Text = "OK";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// passcodeButton
			// 
			this.passcodeButton.Location = new System.Drawing.Point(24, 552);
			this.passcodeButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.passcodeButton.Name = "passcodeButton";
			this.passcodeButton.Size = new System.Drawing.Size(200, 48);
			this.passcodeButton.TabIndex = 14;
			this.passcodeButton.Text = "パスコード設定";
			this.passcodeButton.UseVisualStyleBackColor = true;
			this.passcodeButton.Click += new System.EventHandler(this.passcodeButton_Click);
			// 
			// initialFolderTextBox
			// 
			this.initialFolderTextBox.Location = new System.Drawing.Point(280, 488);
			this.initialFolderTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.initialFolderTextBox.Name = "initialFolderTextBox";
			this.initialFolderTextBox.Size = new System.Drawing.Size(792, 31);
			this.initialFolderTextBox.TabIndex = 13;
			this.initialFolderTextBox.Text = "Initial folder";
			this.initialFolderTextBox.TextChanged += new System.EventHandler(this.initialFolderTextBox_TextChanged);
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new System.Drawing.Point(280, 144);
			this.nameTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(792, 31);
			this.nameTextBox.TabIndex = 4;
			this.nameTextBox.Text = "Title";
			this.nameTextBox.TextChanged += new System.EventHandler(this.nameTextBox_TextChanged);
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(280, 424);
			this.passwordTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(792, 31);
			this.passwordTextBox.TabIndex = 11;
			this.passwordTextBox.Text = "Password";
			this.passwordTextBox.TextChanged += new System.EventHandler(this.passwordTextBox_TextChanged);
			// 
			// titleLabel
			// 
			this.titleLabel.Location = new System.Drawing.Point(120, 24);
			this.titleLabel.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(856, 80);
			this.titleLabel.TabIndex = 1;
			this.titleLabel.Text = "Amazon S3 互換";
			this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// idTextBox
			// 
			this.idTextBox.Location = new System.Drawing.Point(280, 360);
			this.idTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.idTextBox.Name = "idTextBox";
			this.idTextBox.Size = new System.Drawing.Size(792, 31);
			this.idTextBox.TabIndex = 9;
			this.idTextBox.Text = "ID";
			this.idTextBox.TextChanged += new System.EventHandler(this.idTextBox_TextChanged);
			// 
			// imagePanel
			// 
			this.imagePanel.Location = new System.Drawing.Point(24, 24);
			this.imagePanel.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.imagePanel.Name = "imagePanel";
			this.imagePanel.Size = new System.Drawing.Size(80, 80);
			this.imagePanel.TabIndex = 0;
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(912, 648);
			this.cancelButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(160, 48);
			this.cancelButton.TabIndex = 17;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// bottomRightSpacerPanel
			// 
			this.bottomRightSpacerPanel.Location = new System.Drawing.Point(1072, 696);
			this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
			this.bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
			this.bottomRightSpacerPanel.TabIndex = 19;
			// 
			// AmazonS3CompatibleAccountEditControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.bottomRightSpacerPanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.initialFolderLabel);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.idLabel);
			this.Controls.Add(this.endPointLabel);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.passcodeButton);
			this.Controls.Add(this.initialFolderTextBox);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.idTextBox);
			this.Controls.Add(this.imagePanel);
			this.Controls.Add(this.endPointTextBox);
			this.Controls.Add(this.schemeGroupBox);
			this.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.Name = "AmazonS3CompatibleAccountEditControl";
			this.Size = new System.Drawing.Size(1096, 720);
			this.schemeGroupBox.ResumeLayout(false);
			this.schemeGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

        #endregion
    }
}
