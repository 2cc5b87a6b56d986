using System;
using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// Paints an ImageSet centred in a control, at the scale its owner reports on each paint.
    /// </summary>
    class ImageSetLabel
    {
        private readonly Control m_control;
        private readonly Func<SizeF> m_dpiScale;

        public ImageSetLabel(Control control, ImageSet image, Func<SizeF> dpiScale)
        {
            m_control = control;
            Image = image;
            m_dpiScale = dpiScale;
            m_control.Paint += Control_Paint;
            m_control.Invalidate();
        }

        public ImageSet Image { get; }

        private void Control_Paint(object sender, PaintEventArgs e)
        {
            // The scale is fetched on every paint rather than stored, so a DPI change shows at the
            // next repaint.
            var scale = m_dpiScale();
            var size = Image.CalcSize(scale);
            var client = m_control.ClientSize;
            // Centred by halving the spare room: a 64×64 image in an 80×80 client lands at (8, 8).
            // A larger image gets negative offsets and is clipped equally on both sides.
            var rect = new Rectangle((client.Width - size.Width) / 2, (client.Height - size.Height) / 2, size.Width, size.Height);
            new DrawContext(m_control, e.Graphics).Draw(Image, rect, scale);
        }
    }
}
