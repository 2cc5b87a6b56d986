/*
 * Provides the editing panel for one ZalralinAccount, built on AccountEditControl. For a new
 * account the constructor leaves the text boxes empty; for an existing one it fills them from a
 * new instance rebuilt from the given account's config. Every text change then checks again
 * whether Save is allowed. Save builds a fresh ZalralinAccount under the base AccountID from the
 * boxes, encoding the secret key, and hands it to the inherited Save. Cancel and passcode editing
 * also go to inherited methods.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Lib;

namespace fennerix
{
	class ZalralinAccountEditControl : AccountEditControl
	{
		//アカウントの表示
		ZalralinAccount m_editAccount = null;

		private IContainer components = null;
		private Button saveButton;
		private Button passcodeButton;
		private TextBox initialFolderTextBox;
		private TextBox nameTextBox;
		private TextBox passwordTextBox;
		private Label titleLabel;
		private TextBox idTextBox;
		private Panel imagePanel;
		private GroupBox groupBox1;
		private Label idLabel;
		private Label passwordLabel;
		private Label nameLabel;
		private Label initialFolderLabel;
		private LinkLabel createFreeAccountLinkLabel;
		private GroupBox groupBox2;
		private Button cancelButton;
		private Panel bottomRightSpacerPanel;

		public ZalralinAccountEditControl(AccountEditControlAccessor accessor, ZalralinAccount editAccount)
            : base(accessor, editAccount)
		{
			InitializeComponent();
			InitializeImage(imagePanel, ImageManager.Instance.Get(ImageID.ZalralinAccount));
            ApplyLanguage();

			if (editAccount == null)
			{
				//アカウントの新規登録ならば、フォームのデフォルト値では入力できない
				idTextBox.Text = "";
				passwordTextBox.Text = "";
				nameTextBox.Text = "";
				initialFolderTextBox.Text = "";
			}
			else
			{
				//アカウントの編集ならば、それをフォームに入力
				m_editAccount = new ZalralinAccount(editAccount.ToConfig());
				idTextBox.Text = m_editAccount.AccessKey;
				// If decoding yields null, the box is left empty rather than null.
				passwordTextBox.Text = EncodeDecodePassword.Decode(m_editAccount.EncodedSecretAccessKey) ?? "";	//パスワードをデコード
				nameTextBox.Text = m_editAccount.AccountName;
				initialFolderTextBox.Text = m_editAccount.InitialPath;
			}

			// Sets the Save button's state explicitly, since a TextChanged event fires only when a
			// box's text actually changes.
			updateControls();
		}

		/// <summary>
		/// Builds the controls only, with no account, image or translated text.
		/// </summary>
		private ZalralinAccountEditControl()
		{
			InitializeComponent();
		}

        public override void ApplyLanguage()
        {
            base.ApplyLanguage();
            StringManager sm = StringManager.Instance;

            // The base class's AccountName fills the @ACCOUNT placeholder in the title template.
            titleLabel.Text = sm.Get(StringID.accountEditTitle, new StringMap { { "@ACCOUNT", AccountName } });
            nameLabel.Text = sm.Get(StringID.accountEditNicknameTitle) + ":";
            idLabel.Text = sm.Get(StringID.accountEditAccessKeyIDTitle) + ":";
            passwordLabel.Text = sm.Get(StringID.accountEditSecretAccessKeyTitle) + ":";
            initialFolderLabel.Text = sm.Get(StringID.accountEditInitialPathTitle) + ":";
            createFreeAccountLinkLabel.Text = sm.Get(StringID.accountEditCreateZalralinAccountLinkTitle);
            passcodeButton.Text = sm.Get(StringID.accountEditPassCodeButtonTitle);
            saveButton.Text = sm.Get(StringID.saveButtonTitle);
            cancelButton.Text = sm.Get(StringID.cancelButtonTitle);
        }

        protected override Account CreateTempAccount(string id)
        {
            return new ZalralinAccount(id);
        }

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Focus starts in the name box when the control first loads.
			ActiveControl = nameTextBox;
		}

		#region イベントハンドラ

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

		//無料アクセスキー作成
		private void createFreeAccountLinkLabel_Click(object sender, EventArgs e)
		{
			Application.Instance.CreateFreeZalralinAccount(ZalralinAccountType.Zalralin);
		}

		//合言葉を書き換える
		private void passcodeButton_Click(object sender, EventArgs e)
		{
			EditPassCode();
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			// The saved account always takes the base AccountID; only the boxes and the passcode
			// supply its other fields.
			ZalralinAccount account = new ZalralinAccount(AccountID);
			account.AccessKey = idTextBox.Text;
			account.EncodedSecretAccessKey = EncodeDecodePassword.Encode(passwordTextBox.Text);     //PW暗号化
			account.AccountName = nameTextBox.Text;
			account.InitialPath = initialFolderTextBox.Text;
			// When m_newEncodedPassCode is null, an edited account keeps its stored passcode and a
			// new one keeps the value it started with.
			account.EncodedPassCode = m_newEncodedPassCode ?? m_editAccount?.EncodedPassCode ?? account.EncodedPassCode;
			Save(account);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Cancel();
		}

		private void updateControls()
		{
			// Save needs both the access key and the secret key; the name and initial folder may
			// be blank, and whitespace counts as filled.
			saveButton.Enabled =
				!(String.IsNullOrEmpty(idTextBox.Text) || String.IsNullOrEmpty(passwordTextBox.Text));
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナーで生成されたコード

		/// <summary>
		/// Layout values are in 192-DPI units, and AutoScaleMode.Dpi scales them to the current
		/// display; the placeholder texts set here are replaced by the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.saveButton = new Button();
			this.passcodeButton = new Button();
			this.initialFolderTextBox = new TextBox();
			this.nameTextBox = new TextBox();
			this.passwordTextBox = new TextBox();
			this.titleLabel = new Label();
			this.idTextBox = new TextBox();
			this.imagePanel = new Panel();
			this.groupBox1 = new GroupBox();
			this.idLabel = new Label();
			this.passwordLabel = new Label();
			this.nameLabel = new Label();
			this.initialFolderLabel = new Label();
			this.createFreeAccountLinkLabel = new LinkLabel();
			this.groupBox2 = new GroupBox();
			this.cancelButton = new Button();
			this.bottomRightSpacerPanel = new Panel();
			this.SuspendLayout();
			// 
			// saveButton
			// 
			this.saveButton.Location = new Point(736, 552);
			this.saveButton.Margin = new Padding(7, 6, 7, 6);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new Size(160, 48);
			this.saveButton.TabIndex = 14;
			this.saveButton.Text = "OK";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new EventHandler(this.saveButton_Click);
			// 
			// passcodeButton
			// 
			this.passcodeButton.Location = new Point(24, 456);
			this.passcodeButton.Margin = new Padding(7, 6, 7, 6);
			this.passcodeButton.Name = "passcodeButton";
			this.passcodeButton.Size = new Size(200, 48);
			this.passcodeButton.TabIndex = 12;
			this.passcodeButton.Text = "Passcode";
			this.passcodeButton.UseVisualStyleBackColor = true;
			this.passcodeButton.Click += new EventHandler(this.passcodeButton_Click);
			// 
			// initialFolderTextBox
			// 
			this.initialFolderTextBox.Location = new Point(280, 336);
			this.initialFolderTextBox.Margin = new Padding(7, 6, 7, 6);
			this.initialFolderTextBox.Name = "initialFolderTextBox";
			this.initialFolderTextBox.Size = new Size(792, 31);
			this.initialFolderTextBox.TabIndex = 10;
			this.initialFolderTextBox.Text = "Initial folder";
			this.initialFolderTextBox.TextChanged += new EventHandler(this.initialFolderTextBox_TextChanged);
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new Point(280, 144);
			this.nameTextBox.Margin = new Padding(7, 6, 7, 6);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new Size(792, 31);
			this.nameTextBox.TabIndex = 4;
			this.nameTextBox.Text = "Title";
			this.nameTextBox.TextChanged += new EventHandler(this.nameTextBox_TextChanged);
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new Point(280, 272);
			this.passwordTextBox.Margin = new Padding(7, 6, 7, 6);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new Size(792, 31);
			this.passwordTextBox.TabIndex = 8;
			this.passwordTextBox.Text = "Password";
			this.passwordTextBox.TextChanged += new EventHandler(this.passwordTextBox_TextChanged);
			// 
			// titleLabel
			// 
			this.titleLabel.Location = new Point(120, 24);
			this.titleLabel.Margin = new Padding(7, 0, 7, 0);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new Size(860, 80);
			this.titleLabel.TabIndex = 1;
			this.titleLabel.Text = "fws storageのアカウント情報を入力してください";
			this.titleLabel.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// idTextBox
			// 
			this.idTextBox.Location = new Point(280, 208);
			this.idTextBox.Margin = new Padding(7, 6, 7, 6);
			this.idTextBox.Name = "idTextBox";
			this.idTextBox.Size = new Size(792, 31);
			this.idTextBox.TabIndex = 6;
			this.idTextBox.Text = "ID";
			this.idTextBox.TextChanged += new EventHandler(this.idTextBox_TextChanged);
			// 
			// imagePanel
			// 
			this.imagePanel.Location = new Point(24, 24);
			this.imagePanel.Margin = new Padding(7, 6, 7, 6);
			this.imagePanel.Name = "imagePanel";
			this.imagePanel.Size = new Size(80, 80);
			this.imagePanel.TabIndex = 0;
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new Point(24, 112);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(1048, 13);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			// 
			// idLabel
			// 
			this.idLabel.Location = new Point(24, 208);
			this.idLabel.Name = "idLabel";
			this.idLabel.Size = new Size(240, 40);
			this.idLabel.TabIndex = 5;
			this.idLabel.Text = "アクセスキー:";
			this.idLabel.TextAlign = ContentAlignment.MiddleRight;
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new Point(24, 272);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new Size(240, 40);
			this.passwordLabel.TabIndex = 7;
			this.passwordLabel.Text = "シークレットキー:";
			this.passwordLabel.TextAlign = ContentAlignment.MiddleRight;
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new Point(24, 144);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new Size(240, 40);
			this.nameLabel.TabIndex = 3;
			this.nameLabel.Text = "名前表示:";
			this.nameLabel.TextAlign = ContentAlignment.MiddleRight;
			// 
			// initialFolderLabel
			// 
			this.initialFolderLabel.Location = new Point(3, 336);
			this.initialFolderLabel.Name = "initialFolderLabel";
			this.initialFolderLabel.Size = new Size(257, 40);
			this.initialFolderLabel.TabIndex = 9;
			this.initialFolderLabel.Text = "初期フォルダ:";
			this.initialFolderLabel.TextAlign = ContentAlignment.MiddleRight;
			// 
			// createFreeAccountLinkLabel
			// 
			this.createFreeAccountLinkLabel.Location = new Point(772, 400);
			this.createFreeAccountLinkLabel.Name = "createFreeAccountLinkLabel";
			this.createFreeAccountLinkLabel.Size = new Size(300, 30);
			this.createFreeAccountLinkLabel.TabIndex = 11;
			this.createFreeAccountLinkLabel.TabStop = true;
			this.createFreeAccountLinkLabel.Text = "無料アカウント作成";
			this.createFreeAccountLinkLabel.TextAlign = ContentAlignment.MiddleRight;
			this.createFreeAccountLinkLabel.Click += new EventHandler(this.createFreeAccountLinkLabel_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new Point(24, 520);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new Size(1048, 13);
			this.groupBox2.TabIndex = 13;
			this.groupBox2.TabStop = false;
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new Point(912, 552);
			this.cancelButton.Margin = new Padding(7, 6, 7, 6);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(160, 48);
			this.cancelButton.TabIndex = 15;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
			// 
			// bottomRightSpacerPanel
			// 
			this.bottomRightSpacerPanel.Location = new Point(1072, 600);
			this.bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
			this.bottomRightSpacerPanel.Size = new Size(24, 24);
			this.bottomRightSpacerPanel.TabIndex = 20;
			// 
			// ZalralinAccountEditControl
			// 
			this.AutoScaleDimensions = new SizeF(192F, 192F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.bottomRightSpacerPanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.createFreeAccountLinkLabel);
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
			this.Margin = new Padding(7, 6, 7, 6);
			this.Name = "ZalralinAccountEditControl";
			this.Size = new Size(1096, 624);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
