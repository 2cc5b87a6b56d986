/*
 * Runs the main window: a list of accounts with buttons to connect, add, edit and remove, a button
 * for the history window, and a notify icon whose menu reaches the application's commands. The
 * account list view calls back into this form through AccountListViewAccessor, and Connect, Edit
 * and Remove pass the account on to the application or to an account list form. The add and edit
 * forms are created on first use and kept, and the list is reloaded whenever this window is
 * activated or one of them shows or hides. A user's close is turned into hiding until Close has
 * set m_closing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Lib;

namespace fennerix {
  /// <summary>
  /// The main window: the account list (connect, new, edit, remove), the history, and the notify
  /// icon whose menu hands on to the application. A user's close only hides the window; the
  /// application's Close really closes it and removes the icon.
  /// </summary>
  internal class ApplicationForm : Form, AccountListViewAccessor {
    /// <summary>
    /// Built in the constructor with this form as its accessor, so its connect, edit and remove
    /// actions arrive at the methods below.
    /// </summary>
    private AccountListView m_accountListView;
    private HistoryForm m_historyForm = new HistoryForm();
    /// <summary>
    /// Created on first use by ShowAccountListForm and reused afterwards; null until then.
    /// </summary>
    private AccountListForm m_newAccountListForm;
    private AccountListForm m_editAccountListForm;
    /// <summary>
    /// Set by Close, so the closing is no longer turned into hiding.
    /// </summary>
    private bool m_closing = false;

    private System.ComponentModel.IContainer components = null;
    private Panel accountPanel;
    private Panel buttonPanel;
    private Button connectButton;
    private Button newAccountButton;
    private Button editAccountButton;
    private Button removeButton;
    private Button historyButton;
    private NotifyIcon notifyIcon;

    public ApplicationForm() {
      InitializeComponent();
      m_accountListView = new AccountListView(this);
      m_accountListView.Dock = DockStyle.Fill;
      m_accountListView.View = View.Details;
      m_accountListView.MultiSelect = false;
      m_accountListView.Parent = accountPanel;
      m_accountListView.Reload();
      m_accountListView.SelectedIndexChanged += (o, a) => UpdateControls();
      // Accounts are added and edited in other windows, so the list is read again whenever this
      // window comes back to the front.
      Activated += (o, a) => Reload();
      notifyIcon.Icon = Icon;
      notifyIcon.Text = Constants.APPLICATION_NAME;
      // Activate(null) brings this window back even when it is hidden or minimized.
      notifyIcon.DoubleClick += (o, a) => Activate(null);

      ApplyLanguage();
      UpdateControls();
    }

    public void ApplyLanguage() {
      var strings = StringManager.Instance;
      Text = strings.Get(StringID.applicationName);
      connectButton.Text = strings.Get(StringID.connectButtonTitle);
      newAccountButton.Text = strings.Get(StringID.newAccountTitle);
      editAccountButton.Text = strings.Get(StringID.editAccountTitle);
      removeButton.Text = strings.Get(StringID.remove);
      historyButton.Text = strings.Get(StringID.accountViewHistoryTitle);
      // The menu is rebuilt because each item's text is fixed when it is built.
      notifyIcon.ContextMenu = BuildNotifyIconMenu();
      m_accountListView.ApplyLanguage();
      m_accountListView.Invalidate();
      m_historyForm.ApplyLanguage();
      m_newAccountListForm?.ApplyLanguage();
      m_editAccountListForm?.ApplyLanguage();
    }

    /// <summary>
    /// A null ID shows this window; an ID shows the history on that entry.
    /// </summary>
    public void Activate(string historyID) {
      if (historyID == null) {
        Show();
        // Show leaves a minimized window minimized, so it is restored before activation.
        if (WindowState == FormWindowState.Minimized) {
          WindowState = FormWindowState.Normal;
        }
        base.Activate();
      } else {
        // For an ID the history window is shown on that entry, and this window is left as it is.
        m_historyForm.Show();
        m_historyForm.Activate(historyID);
        m_historyForm.Activate();
      }
    }

    public HistoryStoreListener HistoryStoreListener {
      get { return m_historyForm; }
    }

    public void ShowNotifyIcon() {
      notifyIcon.Visible = true;
    }

    public void HideNotifyIcon() {
      notifyIcon.Visible = false;
    }

    /// <summary>
    /// Called when the application quits: the icon is removed and the window and the forms it
    /// owns really close.
    /// </summary>
    public new void Close() {
      // Set first: base.Close raises FormClosing, which would otherwise cancel the close and only
      // hide the window.
      m_closing = true;
      notifyIcon.Visible = false;
      m_historyForm.Dispose();
      m_newAccountListForm?.Dispose();
      m_editAccountListForm?.Dispose();
      base.Close();
    }

    public void Reload() {
      m_accountListView.Reload();
      // The account list window, left open, reads its rows from the same account array.
      m_editAccountListForm?.Reload();
      UpdateControls();
    }

    // --- AccountListViewAccessor ---
    public void Connect(Account account) {
      Application.Instance.Open(account, null, false, null);
    }

    public void Edit(Account account) {
      // Editing opens or reuses the edit form, reloads it, and then hands it the account.
      ShowAccountListForm(false).Edit(account);
    }

    public void Remove(Account account) {
      // The account's description is passed under the @ACCOUNT key of the string lookup.
      var message = StringManager.Instance.Get(StringID.confirmRemoveAccount, new StringMap() { { "@ACCOUNT", account.Description } });
      Confirm(message, result => {
        // Nothing changes unless the user confirms; after a removal the list is read again and the
        // buttons updated.
        if (result) {
          Application.Instance.Remove(account);
          Reload();
        }
      });
    }

    protected override void OnLoad(EventArgs e) {
      base.OnLoad(e);
      // The application sets the configured language after this window is built.
      ApplyLanguage();
    }

    protected override void ProcessUpdateDpi(System.Drawing.SizeF oldDpi, System.Drawing.SizeF newDpi) {
      base.ProcessUpdateDpi(oldDpi, newDpi);
      m_accountListView.ProcessUpdateDpi(oldDpi, newDpi);
    }

    private void ApplicationForm_FormClosing(object sender, FormClosingEventArgs e) {
      if (!m_closing) {
        // Cancelling keeps the form alive but hidden; Activate(null) shows it again.
        e.Cancel = true;
        Visible = false;
      }
    }

    private ContextMenu BuildNotifyIconMenu() {
      var application = Application.Instance;
      var menu = new ContextMenu();
      // Both window entries act on this form; the rest call the application's commands.
      menu.MenuItems.Add(BuildMenuItem(StringID.accountViewAcountTitle, () => Activate(null)));
      menu.MenuItems.Add(BuildMenuItem(StringID.accountViewHistoryTitle, () => ShowHistory()));
      // A MenuItem with the text "-" shows as a separator line.
      menu.MenuItems.Add(new MenuItem("-", CurrentDpiScale));
      menu.MenuItems.Add(BuildMenuItem(StringID.accountViewMenuPreferences, () => application.Preferences()));
      menu.MenuItems.Add(BuildMenuItem(StringID.accountViewMenuLicenseInformation, () => application.LicenseInformation()));
      menu.MenuItems.Add(BuildMenuItem(StringID.accountViewMenuFeedback, () => application.Feedback()));
      menu.MenuItems.Add(BuildMenuItem(StringID.accountViewMenuViewLogFile, () => application.Logfile()));
      menu.MenuItems.Add(BuildMenuItem(StringID.menuItemHelp, () => application.Help()));
      menu.MenuItems.Add(BuildMenuItem(StringID.accountViewMenuAboutFennerix, () => application.About()));
      menu.MenuItems.Add(new MenuItem("-", CurrentDpiScale));
      menu.MenuItems.Add(BuildMenuItem(StringID.accountViewMenuQuitFennerix, () => application.Quit()));
      return menu;
    }

    private MenuItem BuildMenuItem(StringID stringID, Action handler) {
      var menuItem = new MenuItem(StringManager.Instance.Get(stringID), CurrentDpiScale);
      menuItem.Click += (object o, EventArgs e) => {
        handler();
      };
      return menuItem;
    }

    private AccountListForm ShowAccountListForm(bool newAccount) {
      // One form is kept per kind, so a second request brings the same window forward rather than
      // opening another.
      var form = newAccount ? m_newAccountListForm : m_editAccountListForm;
      if (form == null) {
        form = new AccountListForm(newAccount);
        // The position is set only when the form is first created; a reused form keeps where it
        // was.
        form.Bounds = Form.CalcFormRect(Cursor.Position, form.Bounds);
        // The list form hides when closed; the accounts it changed are shown here then.
        form.VisibleChanged += (o, a) => Reload();
        if (newAccount) {
          m_newAccountListForm = form;
        } else {
          m_editAccountListForm = form;
        }
      }
      // Reloading before Show makes a reused form reflect accounts changed since it was last
      // shown.
      form.Reload();
      form.Show();
      form.Activate();
      return form;
    }

    private void ShowHistory() {
      m_historyForm.Show();
      m_historyForm.Activate();
    }

    private Account SelectedAccount() {
      // With nothing selected this gives null; the connect and remove buttons are disabled then.
      return m_accountListView.SelectedAccounts().FirstOrDefault();
    }

    private void connectButton_Click(object sender, EventArgs e) {
      Connect(SelectedAccount());
    }

    private void newAccountButton_Click(object sender, EventArgs e) {
      ShowAccountListForm(true);
    }

    private void editAccountButton_Click(object sender, EventArgs e) {
      // Unlike connect and remove, editing needs no selection, so this button is never disabled.
      ShowAccountListForm(false);
    }

    private void removeButton_Click(object sender, EventArgs e) {
      Remove(SelectedAccount());
    }

    private void historyButton_Click(object sender, EventArgs e) {
      ShowHistory();
    }

    private void UpdateControls() {
      var selected = m_accountListView.SelectedIndices.Count != 0;
      connectButton.Enabled = selected;
      removeButton.Enabled = selected;
    }

    protected override void Dispose(bool disposing) {
      // components owns the notify icon, so disposing it also disposes the icon.
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The texts set here are replaced by ApplyLanguage once the form is built and again when it
    /// loads.
    /// </summary>
    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
      accountPanel = new Panel();
      buttonPanel = new Panel();
      connectButton = new Button();
      newAccountButton = new Button();
      editAccountButton = new Button();
      removeButton = new Button();
      historyButton = new Button();
      notifyIcon = new NotifyIcon(components);
      buttonPanel.SuspendLayout();
      SuspendLayout();
      accountPanel.Dock = DockStyle.Fill;
      accountPanel.Location = new System.Drawing.Point(0, 0);
      accountPanel.Margin = new Padding(6);
      accountPanel.Name = "accountPanel";
      accountPanel.Size = new System.Drawing.Size(920, 720);
      accountPanel.TabIndex = 0;
      buttonPanel.Controls.Add(connectButton);
      buttonPanel.Controls.Add(newAccountButton);
      buttonPanel.Controls.Add(editAccountButton);
      buttonPanel.Controls.Add(removeButton);
      buttonPanel.Controls.Add(historyButton);
      buttonPanel.Dock = DockStyle.Bottom;
      buttonPanel.Location = new System.Drawing.Point(0, 720);
      buttonPanel.Margin = new Padding(6);
      buttonPanel.Name = "buttonPanel";
      buttonPanel.Size = new System.Drawing.Size(920, 96);
      buttonPanel.TabIndex = 1;
      connectButton.Location = new System.Drawing.Point(24, 24);
      connectButton.Margin = new Padding(6);
      connectButton.Name = "connectButton";
      connectButton.Size = new System.Drawing.Size(160, 48);
      connectButton.TabIndex = 0;
      connectButton.Text = "接続";
      connectButton.UseVisualStyleBackColor = true;
      connectButton.Click += new EventHandler(connectButton_Click);
      newAccountButton.Location = new System.Drawing.Point(200, 24);
      newAccountButton.Margin = new Padding(6);
      newAccountButton.Name = "newAccountButton";
      newAccountButton.Size = new System.Drawing.Size(160, 48);
      newAccountButton.TabIndex = 1;
      newAccountButton.Text = "アカウント追加";
      newAccountButton.UseVisualStyleBackColor = true;
      newAccountButton.Click += new EventHandler(newAccountButton_Click);
      editAccountButton.Location = new System.Drawing.Point(376, 24);
      editAccountButton.Margin = new Padding(6);
      editAccountButton.Name = "editAccountButton";
      editAccountButton.Size = new System.Drawing.Size(160, 48);
      editAccountButton.TabIndex = 2;
      editAccountButton.Text = "アカウント編集";
      editAccountButton.UseVisualStyleBackColor = true;
      editAccountButton.Click += new EventHandler(editAccountButton_Click);
      removeButton.Location = new System.Drawing.Point(552, 24);
      removeButton.Margin = new Padding(6);
      removeButton.Name = "removeButton";
      removeButton.Size = new System.Drawing.Size(160, 48);
      removeButton.TabIndex = 3;
      removeButton.Text = "削除";
      removeButton.UseVisualStyleBackColor = true;
      removeButton.Click += new EventHandler(removeButton_Click);
      historyButton.Location = new System.Drawing.Point(736, 24);
      historyButton.Margin = new Padding(6);
      historyButton.Name = "historyButton";
      historyButton.Size = new System.Drawing.Size(160, 48);
      historyButton.TabIndex = 4;
      historyButton.Text = "履歴";
      historyButton.UseVisualStyleBackColor = true;
      historyButton.Click += new EventHandler(historyButton_Click);
      AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
      AutoScaleMode = AutoScaleMode.Dpi;
      ClientSize = new System.Drawing.Size(920, 816);
      Controls.Add(accountPanel);
      Controls.Add(buttonPanel);
      Margin = new Padding(6);
      Name = "ApplicationForm";
      Text = "fennerix";
      FormClosing += new FormClosingEventHandler(ApplicationForm_FormClosing);
      buttonPanel.ResumeLayout(false);
      ResumeLayout(false);
    }
  }
}
