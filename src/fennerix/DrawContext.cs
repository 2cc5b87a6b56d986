/*
 * Wraps a Control and its Graphics so callers can draw text, paths, images, lines and buttons at
 * positions relative to a movable origin. The constructor tunes the Graphics through the static
 * Initialize, which ImageSet also calls when it resizes bitmaps. Each drawing method first shifts
 * its point or rectangle by the origin set with SetOrigin, then hands it to Graphics or
 * ButtonRenderer. Callers can therefore lay items out in local coordinates. Text is painted with
 * the system window-text brush.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace fennerix
{
    /// <summary>
    /// Draw コール用の引数.
    /// </summary>
    class DrawContext
    {
        private readonly Control m_control;
        private readonly Graphics m_graphics;
        /// <summary>
        /// Starts at 0xFFFF by 0xFFFF, that is 65535 pixels each way, until SetSize replaces it.
        /// The drawing methods here do not read it.
        /// </summary>
        private Size m_size = new Size(0xFFFF, 0xFFFF);
        private Point m_origin = new Point(0, 0);

        public DrawContext(Control control, Graphics graphics)
        {
            m_control = control;

            m_graphics = graphics;
            Initialize(m_graphics);
        }

        // Graphicsの設定を初期化する
        public static void Initialize(Graphics graphics)
        {
            // Grid-fitted anti-aliased text is turned on only when SystemInfos.IsAntialiasFont is
            // true and the system font-smoothing parameter is also nonzero. Otherwise the Graphics
            // keeps the text hint it already had.
            if (SystemInfos.IsAntialiasFont)
            {
                int f = 0;
                // f receives the system font-smoothing flag, and zero means smoothing is off.
                Win32.SystemParametersInfo(Win32.SPI_GETFONTSMOOTHING, 0, ref f, 0);
                if (0 != f)
                {
                    graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                }
            }

            // Bicubic interpolation is set whatever the font settings are. It governs image
            // scaling, including the bitmap resizing in ImageSet.
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        }

        /// <summary>
        /// 描画領域.
        /// </summary>
        public Size Size => m_size;

        /// <summary>
        /// 描画領域の左上隅の位置.
        /// </summary>
        public Point Origin => m_origin;

        /// <summary>
        /// 描画領域の左上隅の位置を設定.
        /// </summary>
        /// <param name="origin"></param>
        public void SetOrigin(Point origin)
        {
            m_origin = origin;
        }

        public void SetSize(Size size)
        {
            m_size = size;
        }

        // フォントのサイズを大きくする
        public static Font CreateLargeFont(Font font)
        {
            return new Font(font.FontFamily, font.Size * 1.2f, font.Style);
        }

        /// <summary>
        /// テキストを描画する.
        /// </summary>
        /// <param name="text">描画する文字列</param>
        /// <param name="point">描画点</param>
        /// <param name="font">描画に使うフォント</param>
        public void Draw(string text, Point point, Font font)
        {
            // Point is a struct, so Offset moves only this parameter copy and leaves the caller's
            // value unchanged.
            point.Offset(m_origin);
            m_graphics.DrawString(text, font, SystemBrushes.WindowText, point);
        }

        /// <summary>
        /// 行配置の基準点
        /// </summary>
        public enum Alignment {
            Left, Center, Right,
        }

        /// <summary>
        /// 行配置の基準点
        /// </summary>
        public enum LineAlignment
        {
            Top,
            Center,
            Bottom,
        }

        public void Draw(string text, Rectangle rect, Alignment alignment, Font font)
        {
            // Draws on a single line, centred vertically, and trims overflow with an ellipsis at a
            // word boundary.
            Draw(text, rect, alignment, LineAlignment.Center, StringTrimming.EllipsisWord, true,  font);
        }

        public void DrawPath(string path, Rectangle rect, Alignment alignment, Font font)
        {
            // EllipsisPath removes text from the middle, so the start and the last segment of a
            // long path stay visible.
            Draw(path, rect, alignment, LineAlignment.Center, StringTrimming.EllipsisPath, true, font);
        }

        public void Draw(string text, Rectangle rect, Alignment alignment, LineAlignment lineAlignment, StringTrimming trimming, bool singleLine, Font font)
        {
            rect.Offset(m_origin);
            // A new StringFormat is created on every call and disposed once the text is drawn.
            var format = new StringFormat();
            switch (alignment)
            {
                case Alignment.Left: format.Alignment = StringAlignment.Near; break;
                case Alignment.Center: format.Alignment = StringAlignment.Center; break;
                case Alignment.Right: format.Alignment = StringAlignment.Far; break;
            }

            switch (lineAlignment)
            {
                case LineAlignment.Top: format.LineAlignment = StringAlignment.Near; break;
                case LineAlignment.Center: format.LineAlignment = StringAlignment.Center; break;
                case LineAlignment.Bottom: format.LineAlignment = StringAlignment.Far; break;
            }

            format.Trimming = trimming;

            // NoWrap keeps the text on one line. When singleLine is false no flags are set, so the
            // text wraps inside rect.
            format.FormatFlags = singleLine ? StringFormatFlags.NoWrap : 0;

            m_graphics.DrawString(text, font, SystemBrushes.WindowText, rect, format);
            format.Dispose();
        }

        /// <summary>
        /// 画像を描画する.
        /// </summary>
        /// <param name="image">ImageSet</param>
        /// <param name="rect">描画領域</param>
        /// <param name="dpiScale">表示倍率</param>
        public void Draw(ImageSet image, Rectangle rect, SizeF dpiScale)
        {
            rect.Offset(m_origin);
            // ImageSet.Current picks and scales the bitmap for dpiScale, and DrawImage then
            // stretches it into rect, whose size may differ.
            m_graphics.DrawImage(image.Current(dpiScale), rect);
        }

        /// <summary>
        /// ペンでラインを描画する.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="pen"></param>
        public void DrawLine(Point start, Point end, Pen pen)
        {
            start.Offset(m_origin);
            end.Offset(m_origin);
            m_graphics.DrawLine(pen, start, end);
        }

        /// <summary>
        /// ボタン描画.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="title"></param>
        /// <param name="font"></param>
        /// <param name="state"></param>
        public void DrawButton(Rectangle rect, string title, Font font, PushButtonState state)
        {
            rect.Offset(m_origin);
            // The focused argument is always false, so the button is drawn without a focus
            // rectangle.
            ButtonRenderer.DrawButton(m_graphics, rect, title, font, false, state);
        }
    }
}
