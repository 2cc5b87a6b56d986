using System;
using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// Owner-drawn context menu item sized by the DPI scale its creator gives; the text "-" makes a
    /// separator.
    /// </summary>
    class MenuItem : System.Windows.Forms.MenuItem
    {
        private readonly Func<SizeF> m_dpiScale;

        public MenuItem(string text, Func<SizeF> dpiScale) : base(text)
        {
            m_dpiScale = dpiScale;
            OwnerDraw = true;
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);
            var scale = m_dpiScale();
            var space = (int)(Constants.DRAW_ITEM_SPACE * scale.Height);
            // A separator is just a line with spacing above and below: with a scaled spacing of 6
            // the row is 6 × 2 + 1 = 13 pixels high.
            if (Text == "-")
            {
                e.ItemHeight = space * 2 + 1;
                return;
            }
            var size = TextRenderer.MeasureText(Text, SystemInformation.MenuFont);
            // Room for the scaled 16-pixel icon plus four spacings, then the measured text.
            // DrawItem spends two of those spacings around the icon, and the rest is margin after
            // the text.
            e.ItemWidth = (int)((16 + Constants.DRAW_ITEM_SPACE * 4) * scale.Width) + size.Width;
            // The taller of the text and the scaled icon, plus one spacing above and one below.
            e.ItemHeight = Math.Max(size.Height, (int)(16 * scale.Height)) + space * 2;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (Text == "-")
            {
                e.DrawBackground();
                var y = e.Bounds.Top + e.Bounds.Height / 2;
                e.Graphics.DrawLine(SystemPens.ControlDark, e.Bounds.Left, y, e.Bounds.Right, y);
                return;
            }
            DrawItem(e, SystemInformation.MenuFont, Text, null, m_dpiScale());
        }

        /// <summary>
        /// Draws one menu or combo box row: background, a 16-pixel icon (scaled) when image is not
        /// null, and the text after the icon's place.
        /// </summary>
        public static new void DrawItem(DrawItemEventArgs e, Font font, string text, ImageSet image, SizeF scale)
        {
            e.DrawBackground();
            var space = (int)(Constants.DRAW_ITEM_SPACE * scale.Width);
            var iconSize = new Size((int)(16 * scale.Width), (int)(16 * scale.Height));
            var x = e.Bounds.X + space;
            if (image != null)
            {
                e.Graphics.DrawImage(image.Current(scale), new Rectangle(new Point(x, e.Bounds.Y + (e.Bounds.Height - iconSize.Height) / 2), iconSize));
            }
            // The icon's place is kept even without an image, so text in rows with and without
            // icons lines up.
            x += iconSize.Width + space;
            // Disabled or grayed rows always draw in GrayText, whatever ForeColor the state gives.
            var color = (e.State & (DrawItemState.Disabled | DrawItemState.Grayed)) != 0 ? SystemColors.GrayText : e.ForeColor;
            TextRenderer.DrawText(e.Graphics, text, font, new Rectangle(x, e.Bounds.Y, e.Bounds.Right - x, e.Bounds.Height), color, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
