using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// A busy overlay that covers its parent with a message and a running bar. Dispose removes it
    /// from the parent.
    /// </summary>
    internal class ProgressControl : Control
    {
        private readonly ProgressBar m_progressBar = new ProgressBar();

        public ProgressControl(Control parent, string message)
        {
            Text = message;
            BackColor = SystemColors.Window;
            Bounds = parent.ClientRectangle;
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            m_progressBar.Style = ProgressBarStyle.Marquee;
            Controls.Add(m_progressBar);
            UpdateLayout();

            parent.Controls.Add(this);
            BringToFront();
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateLayout();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var dc = new DrawContext(this, e.Graphics);
            // The message sits in the line just above the centred bar.
            var height = Font.Height * 2;
            dc.Draw(Text, new Rectangle(0, m_progressBar.Top - height, Width, height), DrawContext.Alignment.Center, Font);
        }

        /// <summary>
        /// The bar is half the width, at most 200 pixels scaled, and centred.
        /// </summary>
        private void UpdateLayout()
        {
            var scale = ControlExtensions.GetCurrentScale(this);
            var width = System.Math.Min(Width / 2, (int)(200 * scale.Width));
            var height = (int)(16 * scale.Height);
            m_progressBar.SetBounds((Width - width) / 2, (Height - height) / 2, width, height);
        }
    }
}
