/*
 * Hosts an account edit control in a fixed dialog whose window is sized so that its client area
 * fits the control exactly, titled with the account name for either a new or an existing account.
 * ApplyLanguage can be called again later to refresh the title and the control's text.
 */
using System.Windows.Forms;
using Lib;

namespace fennerix {
  internal class AccountEditForm : Form {
    private readonly AccountEditControl m_control;
    private readonly string m_accountName;
    private readonly bool m_edit;

    private System.ComponentModel.IContainer components = null;

    public AccountEditForm(AccountEditControl control, bool edit) {
      InitializeComponent();
      m_control = control;
      m_edit = edit;
      // The name is read once here, so every later title refresh shows this name even if the
      // control's name changes afterwards.
      m_accountName = control.AccountName;
      control.Parent = this;
      // Window size is the control size plus the frame. Example: a 1000-wide window with a
      // 974-wide client area has a 26-pixel frame, so a 900-wide control gives a 926-wide window.
      Bounds = new System.Drawing.Rectangle(Bounds.X, Bounds.Y,
        control.Bounds.Width + Bounds.Width - ClientRectangle.Width,
        control.Bounds.Height + Bounds.Height - ClientRectangle.Height);
      ApplyLanguage();
    }

    public void ApplyLanguage() {
      var strings = StringManager.Instance;
      Text = strings.Get(m_edit ? StringID.editAccountTitle2 : StringID.newAccountTitle2,
        new StringMap { { "@ACCOUNT", m_accountName } });
      m_control.ApplyLanguage();
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      SuspendLayout();
      AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
      AutoScaleMode = AutoScaleMode.Dpi;
      ClientSize = new System.Drawing.Size(974, 529);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      Margin = new Padding(6);
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "AccountEditForm";
      StartPosition = FormStartPosition.Manual;
      Text = "AccountEditForm";
      ResumeLayout(false);
    }
  }
}
