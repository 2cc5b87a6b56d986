/*
 * Lists accounts in one of two modes fixed at construction: kinds of account to create, or
 * existing accounts to edit or remove. Only one of the two list views is created and the other
 * stays null, so the methods branch on which one exists. The form implements the accessor
 * interfaces of both list views and of the edit control, so they call back into it. CreateAccount
 * and Edit open an AccountEditForm, which is kept in m_editForm until the edit control calls
 * Close.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Lib;

namespace fennerix {
  internal class AccountListForm : Form, NewAccountListViewAccessor, AccountListViewAccessor, AccountEditControlAccessor {
    private NewAccountListView m_newAccountListView;
    private AccountListView m_accountListView;
    /// <summary>
    /// The open edit dialog, or null when there is none; Close, Alert and ApplyLanguage forward to
    /// it.
    /// </summary>
    private AccountEditForm m_editForm;

    private System.ComponentModel.IContainer components = null;
    private Panel listPanel;
    private Button closeButton;
    private Button removeButton;
    private Panel bottomRightSpacerPanel;

    public AccountListForm(bool newAccount) {
      InitializeComponent();
      if (newAccount) {
        m_newAccountListView = new NewAccountListView(this);
        m_newAccountListView.Dock = DockStyle.Fill;
        m_newAccountListView.View = View.LargeIcon;
        m_newAccountListView.Parent = listPanel;
        m_newAccountListView.Reload();
        m_newAccountListView.SelectedIndexChanged += (o, a) => UpdateControls();
      } else {
        m_accountListView = new AccountListView(this);
        m_accountListView.Dock = DockStyle.Fill;
        m_accountListView.View = View.LargeIcon;
        m_accountListView.Parent = listPanel;
        m_accountListView.Reload();
        m_accountListView.SelectedIndexChanged += (o, a) => UpdateControls();
      }

      ApplyLanguage();
      UpdateControls();
    }

    public void ApplyLanguage() {
      var strings = StringManager.Instance;
      // The title follows the mode: new-account mode when that list view exists, edit mode
      // otherwise.
      Text = strings.Get(m_newAccountListView != null ? StringID.newAccountTitle : StringID.editAccountTitle);
      if (m_newAccountListView != null) {
        m_newAccountListView.ApplyLanguage();
      } else {
        m_accountListView.ApplyLanguage();
      }
      removeButton.Text = strings.Get(StringID.remove);
      closeButton.Text = strings.Get(StringID.closeButtonTitle);
      // An open edit dialog is relabelled too, so a language change also reaches it.
      if (m_editForm != null) {
        m_editForm.ApplyLanguage();
      }
    }

    /// <summary>
    /// Only the existing-accounts list reloads; in new-account mode only the button state is
    /// refreshed.
    /// </summary>
    public void Reload() {
      if (m_accountListView != null) {
        m_accountListView.Reload();
      }
      UpdateControls();
    }

    public void CreateAccount(AccountCreator accountCreator) {
      // The false flag gives the dialog the new-account title.
      m_editForm = new AccountEditForm(accountCreator.CreateEditControl(this), false);
      m_editForm.ShowDialog(this, null);
    }

    public void Connect(Account account) {}

    public void Edit(Account account) {
      var encodedPassCode = account.PassCode;
      // A null or empty passcode opens the editor at once. Otherwise the editor opens only after
      // the passcode dialog returns OK, with matching left to AccountPassCode against the encoded
      // value and the account.
      if (encodedPassCode != null && !AccountPassCode.IsEmptyPassCode(encodedPassCode, account)) {
        var form = new PassCodeInputForm(passCode => AccountPassCode.MatchesPassCode(passCode, encodedPassCode, account));
        form.ShowDialog(this, result => {
          if (result != DialogResult.OK) {
            return;
          }
          ActivateEditForm(account);
        });
      } else {
        ActivateEditForm(account);
      }
    }

    public void Remove(Account account) {
      UpdateControls();
    }

    public void Add(Account newAccount) {
      Application.Instance.Add(newAccount);
      UpdateControls();
    }

    public void Update(Account account) {
      Application.Instance.Update(account);
      // Assumes existing-accounts mode, where m_accountListView is set.
      m_accountListView.Reload();
      UpdateControls();
    }

    public void Close(AccountEditControl sender) {
      // DialogResult is set before closing so the dialog ends with OK; clearing the field
      // afterwards makes ApplyLanguage skip the closed form.
      m_editForm.DialogResult = DialogResult.OK;
      m_editForm.Close();
      m_editForm = null;
    }

    public System.Drawing.SizeF CurrentDpiScale() {
      return base.CurrentDpiScale();
    }

    public void Alert(string message, System.Action closeHandler = null) {
      m_editForm.Alert(message, closeHandler);
    }

    private void AccountListForm_FormClosing(object sender, FormClosingEventArgs e) {
      // Only the user's close hides the form for reuse; an application exit or a shutdown closes it.
      if (e.CloseReason == CloseReason.UserClosing) {
        e.Cancel = true;
        Visible = false;
      }
    }

    protected override void ProcessUpdateDpi(System.Drawing.SizeF oldDpi, System.Drawing.SizeF newDpi) {
      // The base scales the form first, then the DPI change is forwarded to whichever list view
      // exists.
      base.ProcessUpdateDpi(oldDpi, newDpi);
      if (m_newAccountListView != null) {
        m_newAccountListView.ProcessUpdateDpi(oldDpi, newDpi);
      }
      if (m_accountListView != null) {
        m_accountListView.ProcessUpdateDpi(oldDpi, newDpi);
      }
    }

    private void removeButton_Click(object sender, EventArgs e) {
      var strings = StringManager.Instance;
      // One selected account gets a message naming it by its Description; two or more get the
      // plural message.
      var accounts = m_accountListView.SelectedAccounts();
      var message = (accounts.Count == 1) ?
        strings.Get(StringID.confirmRemoveAccount, new StringMap() { { "@ACCOUNT", accounts.First().Description } }) : strings.Get(StringID.confirmRemoveAccounts);
      Confirm(message, result => {
        if (result) {
          foreach (var account in accounts) {
            Application.Instance.Remove(account);
          }
          // Reload refreshes the list and the button state after the removal.
          Reload();
        }
      });
    }

    private void closeButton_Click(object sender, EventArgs e) {
      CloseModal(DialogResult.Cancel);
    }

    private void ActivateEditForm(Account account) {
      m_editForm = new AccountEditForm(account.CreateEditControl(this), true);
      m_editForm.ShowDialog(this, null);
    }

    private void UpdateControls() {
      // The ?? chain counts the selection of whichever view exists and falls back to 0. Example:
      // new-account mode with 2 items selected gives 2, but the remove button stays hidden.
      var selectedCount = m_newAccountListView?.SelectedIndices?.Count ?? m_accountListView?.SelectedIndices?.Count ?? 0;
      // Removal exists only in existing-accounts mode; elsewhere the button is hidden and
      // therefore disabled.
      removeButton.Visible = m_accountListView != null;
      removeButton.Enabled = removeButton.Visible && (selectedCount != 0);
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      listPanel = new Panel();
      closeButton = new Button();
      removeButton = new Button();
      bottomRightSpacerPanel = new Panel();
      SuspendLayout();
      listPanel.Location = new System.Drawing.Point(24, 24);
      listPanel.Margin = new Padding(6);
      listPanel.Name = "listPanel";
      listPanel.Size = new System.Drawing.Size(960, 440);
      listPanel.TabIndex = 0;
      closeButton.Location = new System.Drawing.Point(824, 488);
      closeButton.Margin = new Padding(6);
      closeButton.Name = "closeButton";
      closeButton.Size = new System.Drawing.Size(160, 48);
      closeButton.TabIndex = 2;
      closeButton.Text = "閉じる";
      closeButton.UseVisualStyleBackColor = true;
      closeButton.Click += new EventHandler(closeButton_Click);
      removeButton.Location = new System.Drawing.Point(648, 488);
      removeButton.Margin = new Padding(6);
      removeButton.Name = "removeButton";
      removeButton.Size = new System.Drawing.Size(160, 48);
      removeButton.TabIndex = 1;
      removeButton.Text = "削除";
      removeButton.UseVisualStyleBackColor = true;
      removeButton.Click += new EventHandler(removeButton_Click);
      bottomRightSpacerPanel.Location = new System.Drawing.Point(984, 536);
      bottomRightSpacerPanel.Name = "bottomRightSpacerPanel";
      bottomRightSpacerPanel.Size = new System.Drawing.Size(24, 24);
      bottomRightSpacerPanel.TabIndex = 19;
      AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
      AutoScaleMode = AutoScaleMode.Dpi;
      ClientSize = new System.Drawing.Size(1008, 561);
      Controls.Add(bottomRightSpacerPanel);
      Controls.Add(removeButton);
      Controls.Add(closeButton);
      Controls.Add(listPanel);
      FormBorderStyle = FormBorderStyle.FixedSingle;
      Margin = new Padding(6);
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "AccountListForm";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      Text = "アカウント追加、編集";
      FormClosing += new FormClosingEventHandler(AccountListForm_FormClosing);
      ResumeLayout(false);
    }
  }
}
