using System;
using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// DPI helpers for controls and tool strip items.
    /// </summary>
    static class ControlExtensions
    {
        /// <summary>
        /// Scale of the control's DPI to 96 DPI; the screen's before the control has a handle.
        /// </summary>
        public static SizeF GetCurrentScale(this Control control)
        {
            using (var graphics = control.IsHandleCreated ? control.CreateGraphics() : Graphics.FromHwnd(IntPtr.Zero))
            {
                return new SizeF(graphics.DpiX / Constants.DEFAULT_DPI, graphics.DpiY / Constants.DEFAULT_DPI);
            }
        }

        /// <summary>
        /// Scales the item's padding, 4 pixels at a scale of 1.
        /// </summary>
        public static void ProcessUpdateDpi(this ToolStripItem item, SizeF scale)
        {
            int h = (int)(4 * scale.Width);
            int v = (int)(4 * scale.Height);
            item.Padding = new Padding(h, v, h, v);
        }

        /// <summary>
        /// A drop-down item does not take the font of the form it belongs to; this makes it follow
        /// the parent's font, also after a DPI change.
        /// </summary>
        public static void SetParent(this ToolStripMenuItem item, Control parent)
        {
            item.Font = parent.Font;
            parent.FontChanged += (o, e) => item.Font = parent.Font;
        }
    }
}
