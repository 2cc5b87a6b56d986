using System;
using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// Base of every form: non-blocking dialogs, message boxes over MessageBoxForm, the DPI scale
    /// and Escape to close.
    /// </summary>
    internal class Form : System.Windows.Forms.Form
    {
        const int WM_QUERYENDSESSION = 0x0011;
        const int WM_DPICHANGED = 0x02E0;

        /// <summary>
        /// Raised on the UI thread when Windows asks a form whether the session may end.
        /// </summary>
        public static event Action QueryEndSession;

        protected ExceptionHandler m_exceptionHandler;

        /// <summary>
        /// Current DPI of the form, 96 at a scale of 1.
        /// </summary>
        private SizeF m_dpi;

        public Form()
        {
            m_exceptionHandler = new ExceptionHandler(this);
            var scale = ControlExtensions.GetCurrentScale(this);
            m_dpi = new SizeF(scale.Width * Constants.DEFAULT_DPI, scale.Height * Constants.DEFAULT_DPI);
        }

        /// <summary>
        /// Shows the form without blocking. The owner stays disabled until the form closes; then
        /// the owner is enabled again (if it was enabled before) and closedHandler gets the
        /// DialogResult.
        /// </summary>
        public void ShowDialog(System.Windows.Forms.Form owner, Action<DialogResult> closedHandler)
        {
            if (owner != null)
            {
                var ownerEnabled = owner.Enabled;
                // Disabling the owner takes the focus from its control; it is given back on close,
                // or the owner's keys stay dead under Mono.
                var ownerActiveControl = owner.ActiveControl;
                owner.Enabled = false;
                // Registered first, so the owner is usable again when closedHandler runs.
                FormClosed += (o, e) =>
                {
                    if (ownerEnabled)
                    {
                        owner.Enabled = true;
                    }
                    owner.Activate();
                    ownerActiveControl?.Focus();
                };
                // Show does not centre on the owner by itself.
                if (StartPosition == FormStartPosition.CenterParent)
                {
                    StartPosition = FormStartPosition.Manual;
                    Location = new Point(owner.Left + (owner.Width - Width) / 2, owner.Top + (owner.Height - Height) / 2);
                }
            }
            FormClosed += (o, e) => closedHandler?.Invoke(DialogResult);
            // Over an owner in a modal loop the form runs modal too: Mono closes no form while
            // another modal one is active.
            if (owner != null && owner.Modal)
            {
                base.ShowDialog(owner);
                return;
            }
            Show(owner);
        }

        /// <summary>
        /// Closes the form with the result handed to ShowDialog's closedHandler.
        /// </summary>
        public void CloseModal(DialogResult result)
        {
            DialogResult = result;
            Close();
        }

        public void Alert(string message, Action closedHandler = null)
        {
            ShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Warning, result => closedHandler?.Invoke());
        }

        public void Message(string message, Action closedHandler = null)
        {
            ShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Information, result => closedHandler?.Invoke());
        }

        /// <summary>
        /// closedHandler gets true for OK, Yes and Retry.
        /// </summary>
        public void Confirm(string message, Action<bool> closedHandler, MessageBoxButtons buttons = MessageBoxButtons.OKCancel)
        {
            ShowMessageBox(message, buttons, MessageBoxIcon.Question, result => closedHandler(result == DialogResult.OK || result == DialogResult.Yes || result == DialogResult.Retry));
        }

        private void ShowMessageBox(string message, MessageBoxButtons buttons, MessageBoxIcon icon, Action<DialogResult> closedHandler)
        {
            new MessageBoxForm().Show(this, message, StringManager.Instance.Get(StringID.applicationName), buttons, icon, closedHandler);
        }

        /// <summary>
        /// Scale of the form's DPI to 96 DPI.
        /// </summary>
        public SizeF CurrentDpiScale()
        {
            return new SizeF(m_dpi.Width / Constants.DEFAULT_DPI, m_dpi.Height / Constants.DEFAULT_DPI);
        }

        /// <summary>
        /// Called after the form moved to a monitor of another DPI; scales the form and its font.
        /// </summary>
        protected virtual void ProcessUpdateDpi(SizeF oldDpi, SizeF newDpi)
        {
            Scale(new SizeF(newDpi.Width / oldDpi.Width, newDpi.Height / oldDpi.Height));
            Font = new Font(Font.FontFamily, Font.Size * newDpi.Height / oldDpi.Height, Font.Style);
        }

        protected virtual bool IsEnabledEscapeKeyClose()
        {
            return true;
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape && IsEnabledEscapeKeyClose())
            {
                CloseModal(DialogResult.Cancel);
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_QUERYENDSESSION)
            {
                QueryEndSession?.Invoke();
            }
            else if (m.Msg == WM_DPICHANGED)
            {
                // The new DPI is in the low (X) and high (Y) words of wParam.
                var oldDpi = m_dpi;
                var value = m.WParam.ToInt64();
                m_dpi = new SizeF(value & 0xFFFF, (value >> 16) & 0xFFFF);
                ProcessUpdateDpi(oldDpi, m_dpi);
            }
        }

        /// <summary>
        /// Places a form of the given size centred on position, moved inside the working area of
        /// the screen holding position (e.g. next to the notification icon).
        /// </summary>
        public static Rectangle CalcFormRect(Point position, Rectangle bounds)
        {
            var area = Screen.FromPoint(position).WorkingArea;
            var x = Math.Max(area.Left, Math.Min(position.X - bounds.Width / 2, area.Right - bounds.Width));
            var y = Math.Max(area.Top, Math.Min(position.Y - bounds.Height / 2, area.Bottom - bounds.Height));
            return new Rectangle(x, y, bounds.Width, bounds.Height);
        }
    }
}
