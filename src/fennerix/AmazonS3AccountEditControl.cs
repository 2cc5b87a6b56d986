/*
 * Edits S3 account settings. The constructor fills the fields with blanks and https selected, or
 * from a copy of the given account. ApplyLanguage relabels the controls and refills the endpoint
 * list, keeping the selected index or picking the entry whose language default matches the system
 * language. Each text change reruns updateControls to enable or disable saving. saveButton_Click
 * builds a new account under AccountID from the fields and hands it to Save.
 */
using System;
using System.Windows.Forms;

using Lib;

using LibS3;

namespace fennerix
{
	internal partial class AmazonS3AccountEditControl : AccountEditControl
	{
		/// <summary>
		/// Stays null when creating a new account; saveButton_Click relies on that through ?. when
		/// choosing the pass code.
		/// </summary>
		private AmazonS3Account m_editAccount;

		public AmazonS3AccountEditControl(AccountEditControlAccessor accessor, AmazonS3Account editAccount) : base(accessor, editAccount)
		{
			InitializeComponent();
			InitializeImage(this.imagePanel, ImageManager.Instance.Get(ImageID.AmazonS3Account));
			ApplyLanguage();

			if (editAccount == null)
			{
				this.idTextBox.Text = "";
				this.passwordTextBox.Text = "";
				this.nameTextBox.Text = "";
				this.initialFolderTextBox.Text = "";
				this.httpsRadioButton.Checked = true;
			}
			else
			{
				// A new object built from editAccount's config, so this control edits its own
				// instance rather than the caller's.
				this.m_editAccount = new AmazonS3Account(editAccount.ToConfig());

				this.idTextBox.Text = this.m_editAccount.AccessKeyID;
				// Decode may yield null, in which case the box is left empty.
				this.passwordTextBox.Text = EncodeDecodePassword.Decode(this.m_editAccount.EncodedSecretAccessKey) ?? "";
				this.nameTextBox.Text = this.m_editAccount.AccountName;
				this.initialFolderTextBox.Text = this.m_editAccount.InitialPath;
				this.httpsRadioButton.Checked = this.m_editAccount.IsSecure;
				// If no endpoint matches, the selection ApplyLanguage already made stays in place.
				for (var index = 0; index < S3EndPoint.All.Length; index++)
				{
					if (S3EndPoint.All[index].EndPoint == this.m_editAccount.EndPoint)
					{
						this.endPointComboBox.SelectedIndex = index;
						break;
					}
				}
			}

			// Checking https unchecks http, but unchecking it checks nothing, so http is set
			// explicitly to keep one scheme selected.
			this.httpRadioButton.Checked = !this.httpsRadioButton.Checked;
			// Run once after filling, so a new account starts with save disabled because both key
			// fields are empty.
			this.updateControls();
		}

		private AmazonS3AccountEditControl()
		{
			InitializeComponent();
		}

		public override void ApplyLanguage()
		{
			base.ApplyLanguage();
			var sm = StringManager.Instance;
			titleLabel.Text = sm.Get(StringID.accountEditTitle, new StringMap { { "@ACCOUNT", AccountName } });
			nameLabel.Text = sm.Get(StringID.accountEditNicknameTitle) + ":";
			endPointLabel.Text = sm.Get(StringID.accountEditEndPointTitle2) + ":";
			idLabel.Text = sm.Get(StringID.accountEditAccessKeyIDTitle) + ":";
			passwordLabel.Text = sm.Get(StringID.accountEditSecretAccessKeyTitle) + ":";
			initialFolderLabel.Text = sm.Get(StringID.accountEditInitialPathTitle) + ":";
			passcodeButton.Text = sm.Get(StringID.accountEditPassCodeButtonTitle);
			saveButton.Text = sm.Get(StringID.saveButtonTitle);
			cancelButton.Text = sm.Get(StringID.cancelButtonTitle);

			var language = SystemInfos.Language();
			// Read before Clear, which drops the selection; on the constructor's call it is -1, so
			// the language default is chosen.
			var endPointIndex = endPointComboBox.SelectedIndex;
			endPointComboBox.Items.Clear();

			for (var index = 0; index < S3EndPoint.All.Length; index++)
			{
				var endPointModel = S3EndPoint.All[index];
				// Entries are listed as "name(endpoint)", with JPName used when the system
				// language is Japanese.
				endPointComboBox.Items.Add(string.Format("{0}({1})", (language == Language.Ja ? endPointModel.JPName : endPointModel.Name), endPointModel.EndPoint));
				if (endPointIndex == -1 && endPointModel.LanguageDefault == language.StringValue())
				{
					endPointIndex = index;
				}
			}
			endPointComboBox.SelectedIndex = endPointIndex;
		}

		protected override Account CreateTempAccount(string id)
		{
			return new AmazonS3Account(id);
		}

		protected override void OnLoad(EventArgs e)
		{
 			base.OnLoad(e);
			// Focus starts on the name field once the control loads.
			this.ActiveControl = this.nameTextBox;
		}

		private void idTextBox_TextChanged(object sender, EventArgs e)
		{
			this.updateControls();
		}

		private void passwordTextBox_TextChanged(object sender, EventArgs e)
		{
			this.updateControls();
		}

		private void nameTextBox_TextChanged(object sender, EventArgs e)
		{
			this.updateControls();
		}

		private void initialFolderTextBox_TextChanged(object sender, EventArgs e)
		{
			this.updateControls();
		}

		private void passcodeButton_Click(object sender, EventArgs e)
		{
			this.EditPassCode();
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			var account = new AmazonS3Account(this.AccountID);
			account.EndPoint = S3EndPoint.All[this.endPointComboBox.SelectedIndex].EndPoint;
			account.IsSecure = this.httpsRadioButton.Checked;
			account.AccessKeyID = this.idTextBox.Text;
			account.EncodedSecretAccessKey = EncodeDecodePassword.Encode(this.passwordTextBox.Text) ?? "";
			account.AccountName = this.nameTextBox.Text;
			account.InitialPath = this.initialFolderTextBox.Text;
			// Uses m_newEncodedPassCode if set, else the edited account's pass code, else the
			// value the fresh account already holds.
			account.EncodedPassCode = this.m_newEncodedPassCode ?? this.m_editAccount?.EncodedPassCode ?? account.EncodedPassCode;
			this.Save(account);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.Cancel();
		}

		private void updateControls()
		{
			// Only the access key and the secret must be non-empty; the name, folder and endpoint
			// are not checked.
			this.saveButton.Enabled = !string.IsNullOrEmpty(this.idTextBox.Text) && !string.IsNullOrEmpty(this.passwordTextBox.Text);
		}
	}
}
