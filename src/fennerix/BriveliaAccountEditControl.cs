/*
 * Provides a WinForms editor for an account's user ID, password, display name, initial path,
 * auto-login flag and passcode, built on AccountEditControl. The constructor fills the fields from
 * a rebuilt copy of the given account, or blanks them for a new one. Each text change reruns
 * updateControls, which gates the Save button. Save builds a fresh BriveliaAccount under the base
 * AccountID and passes it to the base Save; cancel and passcode editing also go to base methods.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
	internal class BriveliaAccountEditControl : AccountEditControl
	{
		private BriveliaAccount m_editAccount;

		private System.ComponentModel.IContainer components;
		private CheckBox autoLoginCheckBox;
		private Button cancelButton;
		private GroupBox groupBox2;
		private LinkLabel linkLabel1;
		private Label initialFolderLabel;
		private Label nameLabel;
		private Label passwordLabel;
		private Label idLabel;
		private GroupBox groupBox1;
		private Button saveButton;
		private Button passcodeButton;
		private TextBox initialFolderTextBox;
		private TextBox nameTextBox;
		private TextBox passwordTextBox;
		private Label titleLabel;
		private TextBox idTextBox;
		private Panel imagePanel;

		public BriveliaAccountEditControl(AccountEditControlAccessor accessor, BriveliaAccount editAccount)
			: base(accessor, editAccount)
		{
			InitializeComponent();
			InitializeImage(imagePanel, ImageManager.Instance.Get(ImageID.BriveliaAccount));
			ApplyLanguage();

			if (editAccount == null)
			{
				idTextBox.Text = "";
				passwordTextBox.Text = "";
				nameTextBox.Text = "";
				initialFolderTextBox.Text = "";
				autoLoginCheckBox.Checked = true;
			}
			else
			{
				// The form reads from an account rebuilt from the given one's config, and later
				// takes its passcode from there, rather than using the passed object directly.
				m_editAccount = new BriveliaAccount(editAccount.ToConfig());
				idTextBox.Text = m_editAccount.UserID;
				// Decode can yield null, so an empty string is used instead, which also leaves
				// Save disabled.
				passwordTextBox.Text = EncodeDecodePassword.Decode(m_editAccount.EncodedPassword) ?? "";
				nameTextBox.Text = m_editAccount.AccountName;
				initialFolderTextBox.Text = m_editAccount.InitialPath;
				autoLoginCheckBox.Checked = m_editAccount.AutoLogin;
			}

			// Rechecks Save once after filling, covering fields whose text did not change and so
			// raised no TextChanged.
			updateControls();
		}

		/// <summary>
		/// Builds only the controls, with no image, language text or field values.
		/// </summary>
		private BriveliaAccountEditControl()
		{
			InitializeComponent();
		}

		public override void ApplyLanguage()
		{
			base.ApplyLanguage();
			var stringManager = StringManager.Instance;

			titleLabel.Text = stringManager.Get(StringID.accountEditTitle, new Lib.StringMap() { { "@ACCOUNT", AccountName } });
			nameLabel.Text = stringManager.Get(StringID.accountEditNicknameTitle, null) + ":";
			idLabel.Text = stringManager.Get(StringID.accountEditIDTitle, null) + ":";
			passwordLabel.Text = stringManager.Get(StringID.accountEditPasswordTitle, null) + ":";
			initialFolderLabel.Text = stringManager.Get(StringID.accountEditInitialPathTitle, null) + ":";
			autoLoginCheckBox.Text = stringManager.Get(StringID.accountEditAutoLoginButtonTitle, null);
			passcodeButton.Text = stringManager.Get(StringID.accountEditPassCodeButtonTitle, null);
			saveButton.Text = stringManager.Get(StringID.saveButtonTitle, null);
			cancelButton.Text = stringManager.Get(StringID.cancelButtonTitle, null);
		}

		protected override Account CreateTempAccount(string id)
		{
			return new BriveliaAccount(id);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Focus starts on the display name box rather than the ID box.
			ActiveControl = nameTextBox;
		}

		private void idTextBox_TextChanged(object sender, EventArgs e)
		{
			updateControls();
		}

		private void passwordTextBox_TextChanged(object sender, EventArgs e)
		{
			updateControls();
		}

		private void nameTextBox_TextChanged(object sender, EventArgs e)
		{
			updateControls();
		}

		private void initialFolderTextBox_TextChanged(object sender, EventArgs e)
		{
			updateControls();
		}

		private void passcodeButton_Click(object sender, EventArgs e)
		{
			EditPassCode();
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			var account = new BriveliaAccount(AccountID);

			account.UserID = idTextBox.Text;
			account.EncodedPassword = EncodeDecodePassword.Encode(passwordTextBox.Text);
			account.AutoLogin = autoLoginCheckBox.Checked;
			account.AccountName = nameTextBox.Text;
			account.InitialPath = initialFolderTextBox.Text;
			// A passcode set through EditPassCode wins, then the edited account's, else the new
			// account's own value, e.g. a new account with no passcode edit keeps its default.
			account.EncodedPassCode = m_newEncodedPassCode ?? m_editAccount?.EncodedPassCode ?? account.EncodedPassCode;

			Save(account);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Cancel();
		}

		private void updateControls()
		{
			// Only ID and password are required: ID "abc" with an empty password keeps Save
			// disabled, while name and folder may stay empty.
			saveButton.Enabled = !string.IsNullOrEmpty(idTextBox.Text)
								&& !string.IsNullOrEmpty(passwordTextBox.Text);
		}

		private void BriveliaAccountEditControl_Load(object sender, EventArgs e)
		{

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.autoLoginCheckBox = new System.Windows.Forms.CheckBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.initialFolderLabel = new System.Windows.Forms.Label();
			this.nameLabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.idLabel = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.saveButton = new System.Windows.Forms.Button();
			this.passcodeButton = new System.Windows.Forms.Button();
			this.initialFolderTextBox = new System.Windows.Forms.TextBox();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.titleLabel = new System.Windows.Forms.Label();
			this.idTextBox = new System.Windows.Forms.TextBox();
			this.imagePanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// autoLoginCheckBox
			// 
			this.autoLoginCheckBox.AutoSize = true;
			this.autoLoginCheckBox.Location = new System.Drawing.Point(20, 326);
			this.autoLoginCheckBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.autoLoginCheckBox.Name = "autoLoginCheckBox";
			this.autoLoginCheckBox.Size = new System.Drawing.Size(141, 28);
			this.autoLoginCheckBox.TabIndex = 12;
			this.autoLoginCheckBox.Text = "Auto login";
			this.autoLoginCheckBox.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.AutoSize = true;
			this.cancelButton.Location = new System.Drawing.Point(775, 435);
			this.cancelButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(200, 34);
			this.cancelButton.TabIndex = 16;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(15, 402);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(960, 13);
			this.groupBox2.TabIndex = 14;
			this.groupBox2.TabStop = false;
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Location = new System.Drawing.Point(786, 287);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(194, 24);
			this.linkLabel1.TabIndex = 11;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "無料アカウント作成";
			// 
			// initialFolderLabel
			// 
			this.initialFolderLabel.Location = new System.Drawing.Point(20, 250);
			this.initialFolderLabel.Name = "initialFolderLabel";
			this.initialFolderLabel.Size = new System.Drawing.Size(240, 31);
			this.initialFolderLabel.TabIndex = 9;
			this.initialFolderLabel.Text = "アクセスキー:";
			this.initialFolderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(20, 120);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(240, 31);
			this.nameLabel.TabIndex = 3;
			this.nameLabel.Text = "名前表示:";
			this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(20, 206);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(240, 31);
			this.passwordLabel.TabIndex = 7;
			this.passwordLabel.Text = "シークレットキー:";
			this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// idLabel
			// 
			this.idLabel.Location = new System.Drawing.Point(20, 163);
			this.idLabel.Name = "idLabel";
			this.idLabel.Size = new System.Drawing.Size(240, 31);
			this.idLabel.TabIndex = 5;
			this.idLabel.Text = "アクセスキー:";
			this.idLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(20, 100);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(960, 13);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			// 
			// saveButton
			// 
			this.saveButton.AutoSize = true;
			this.saveButton.Location = new System.Drawing.Point(561, 435);
			this.saveButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(200, 34);
			this.saveButton.TabIndex = 15;
			this.saveButton.Text = "OK";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// passcodeButton
			// 
			this.passcodeButton.AutoSize = true;
			this.passcodeButton.Location = new System.Drawing.Point(20, 366);
			this.passcodeButton.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.passcodeButton.Name = "passcodeButton";
			this.passcodeButton.Size = new System.Drawing.Size(200, 34);
			this.passcodeButton.TabIndex = 13;
			this.passcodeButton.Text = "Passcode";
			this.passcodeButton.UseVisualStyleBackColor = true;
			this.passcodeButton.Click += new System.EventHandler(this.passcodeButton_Click);
			// 
			// initialFolderTextBox
			// 
			this.initialFolderTextBox.Location = new System.Drawing.Point(280, 250);
			this.initialFolderTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.initialFolderTextBox.Name = "initialFolderTextBox";
			this.initialFolderTextBox.Size = new System.Drawing.Size(700, 31);
			this.initialFolderTextBox.TabIndex = 10;
			this.initialFolderTextBox.Text = "Initial folder";
			this.initialFolderTextBox.TextChanged += new System.EventHandler(this.initialFolderTextBox_TextChanged);
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new System.Drawing.Point(280, 120);
			this.nameTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(700, 31);
			this.nameTextBox.TabIndex = 4;
			this.nameTextBox.Text = "Title";
			this.nameTextBox.TextChanged += new System.EventHandler(this.nameTextBox_TextChanged);
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(280, 206);
			this.passwordTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(700, 31);
			this.passwordTextBox.TabIndex = 8;
			this.passwordTextBox.Text = "Password";
			this.passwordTextBox.TextChanged += new System.EventHandler(this.passwordTextBox_TextChanged);
			// 
			// titleLabel
			// 
			this.titleLabel.Location = new System.Drawing.Point(120, 20);
			this.titleLabel.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(860, 80);
			this.titleLabel.TabIndex = 1;
			this.titleLabel.Text = "briveliaのアカウント情報を入力してください";
			this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// idTextBox
			// 
			this.idTextBox.Location = new System.Drawing.Point(280, 163);
			this.idTextBox.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.idTextBox.Name = "idTextBox";
			this.idTextBox.Size = new System.Drawing.Size(700, 31);
			this.idTextBox.TabIndex = 6;
			this.idTextBox.Text = "ID";
			this.idTextBox.TextChanged += new System.EventHandler(this.idTextBox_TextChanged);
			// 
			// imagePanel
			// 
			this.imagePanel.Location = new System.Drawing.Point(20, 20);
			this.imagePanel.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.imagePanel.Name = "imagePanel";
			this.imagePanel.Size = new System.Drawing.Size(80, 80);
			this.imagePanel.TabIndex = 0;
			// 
			// BriveliaAccountEditControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 24F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.initialFolderLabel);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.idLabel);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.passcodeButton);
			this.Controls.Add(this.initialFolderTextBox);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.idTextBox);
			this.Controls.Add(this.imagePanel);
			this.Controls.Add(this.autoLoginCheckBox);
			this.Margin = new System.Windows.Forms.Padding(7, 6, 7, 6);
			this.Name = "BriveliaAccountEditControl";
			this.Size = new System.Drawing.Size(1000, 500);
			this.Load += new System.EventHandler(this.BriveliaAccountEditControl_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
