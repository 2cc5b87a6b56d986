/*
 * Builds a drag-and-drop cursor: the standard arrow, with a tooltip-coloured box beside it that
 * holds a copy or move mark and then the given text. CreateDragAndDropCursor measures the text and
 * sizes the box. It asks BottomRightPosition where the arrow's visible pixels end, then paints the
 * box and DrawMark into a 32-bit ARGB bitmap. It draws the arrow over that and converts the bitmap
 * to a Cursor through ToCursor. Any exception along the way yields the plain arrow.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using static Win32;

namespace fennerix
{
    /// <summary>
    /// カーソルに関するユーティリティ
    /// </summary>
    internal class CursorUtil
    {
        /// <summary>
        /// Drag And Drop に使用するカーソルを作成します。
        /// </summary>
        public static Cursor CreateDragAndDropCursor(string text, bool moves)
        {
            var normal = Cursors.Arrow;
            try {
                var font = SystemInfos.DefaultFont;
                var DIP = new Size();
                Size textSize;
                using (var g = Graphics.FromHwnd(IntPtr.Zero)) {
                    DrawContext.Initialize(g);
                    // Pixels per device-independent unit, truncated: at twice DEFAULT_DPI this is
                    // 2, and at one and a half times it is still 1. It serves as the margin around
                    // the mark and text and between them.
                    DIP.Width = (int)(1f * g.DpiX / Constants.DEFAULT_DPI);
                    DIP.Height = (int)(1f * g.DpiY / Constants.DEFAULT_DPI);
                    textSize = g.MeasureString(text, font).ToSize();
                }
                // The mark is three quarters of the text height. With 20-pixel-high text and DIP
                // 1, markSize is 15 and the box is the text width plus 18 wide, by 22 high.
                var markSize = (int)(textSize.Height * 0.75);
                var bufferSize = textSize;
                {   // 余白位置
                    bufferSize.Width += DIP.Width + markSize + DIP.Width + DIP.Width;
                    bufferSize.Height += DIP.Height + DIP.Height;
                }
                // The bitmap spans the cursor plus the whole box, so a box placed at any point
                // inside the cursor's area still fits.
                var allSize = normal.Size;
                {   // 全体サイズ
                    allSize.Width += bufferSize.Width;
                    allSize.Height += bufferSize.Height;
                }
                using (var bmp = new Bitmap(allSize.Width, allSize.Height, PixelFormat.Format32bppArgb)) {
                    using (var gx = Graphics.FromImage(bmp)) {
                        DrawContext.Initialize(gx);
                        gx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        var pos = BottomRightPosition(normal);
                        var area = new Rectangle(pos, bufferSize);
                        gx.FillRectangle(SystemBrushes.Info, area);
                        // One pixel smaller because DrawRectangle covers width plus one pixels;
                        // this keeps the frame's right and bottom edges inside area.
                        gx.DrawRectangle(SystemPens.WindowFrame, new Rectangle(area.X, area.Y, area.Width - 1, area.Height - 1));
                        var color = SystemBrushes.InfoText;
                        var x = area.X + DIP.Width;
                        var y = area.Y + DIP.Height;
                        DrawMark(gx, color, x, y, DIP, textSize, markSize, moves);
                        x += markSize + DIP.Width;
                        gx.DrawString(text, font, color, x, y);
                        // Drawn last so the arrow lies on top of the box where they overlap.
                        normal.Draw(gx, new Rectangle(Point.Empty, allSize));
                    }
                    // The arrow was drawn at the origin, so its own hotspot is also correct for
                    // the new cursor.
                    return ToCursor(bmp, normal.HotSpot);
                }
            } catch (Exception) {
                return normal;
            }
        }

        /// <summary>
        /// 右下位置を探る
        /// </summary>
        private static Point BottomRightPosition(Cursor cursor)
        {
            var pos = Point.Empty;
            using (var bmp = new Bitmap(cursor.Size.Width, cursor.Size.Height, PixelFormat.Format32bppArgb)) {
                using (var g = Graphics.FromImage(bmp)) {
                    cursor.Draw(g, new Rectangle(Point.Empty, bmp.Size));
                }
                // Keeps the largest X and the largest Y of any non-transparent pixel separately,
                // which gives the bottom-right corner of the arrow's bounding box. A fully
                // transparent cursor gives (0,0).
                for (int y = 0; y < bmp.Size.Height; y++) {
                    for (int x = 0; x < bmp.Size.Width; x++) {
                        if (bmp.GetPixel(x, y).A != 0) {
                            pos.X = Math.Max(pos.X, x);
                            pos.Y = Math.Max(pos.Y, y);
                        }
                    }
                }
            }
            // Lifts the box to three quarters of that height, so it starts above the arrow's
            // lowest point: a bottom at Y 18 becomes 13.
            pos.Y = (int)(pos.Y * 0.75);
            return pos;
        }

        /// <summary>
        /// 描画
        /// </summary>
        private static void DrawMark(Graphics g, Brush color, int x, int y, Size textSpace, Size textSize, int markSize, bool moves)
        {
            // Pen width is the DPI scale rounded to the nearest integer, which gives 1 at
            // DEFAULT_DPI.
            var penWidth = (int)(g.DpiY / Constants.DEFAULT_DPI + 0.5);
            using (var pen = new Pen(color, penWidth)) {
                // 線を真ん中に描画するため描画位置を修正
                var px = x + textSpace.Width;
                // px adds one more margin after x, and py is the text's vertical middle. ml is
                // half the mark, so with markSize 15 the strokes reach 7 pixels either side of py.
                var py = y + textSize.Height / 2;
                var ml = markSize / 2;
                if (!moves) {
                    // Copy mark = +
                    g.DrawLine(pen, px, py, px + markSize, py);
                    g.DrawLine(pen, px + ml, py - ml, px + ml, py + ml);
                } else {
                    // Move mark = ->
                    g.DrawLine(pen, px, py, px + markSize, py);
                    g.DrawLine(pen, px + markSize, py, px + ml, py - ml);
                    g.DrawLine(pen, px + markSize, py, px + ml, py + ml);
                }
            }
        }

        /// <summary>
        /// Cursorのインスタンスを作成します。
        /// </summary>
        private static Cursor ToCursor(Bitmap bmp, Point hotSpot)
        {
            var hIcon = IntPtr.Zero;
            var hCursor = IntPtr.Zero;
            var ic = new ICONINFO();
            try {
                hIcon = bmp.GetHicon();
                // GetIconInfo fills ic with the icon's colour and mask bitmaps. Setting fIcon to
                // false and supplying the hotspot makes CreateIconIndirect build a cursor instead
                // of an icon.
                GetIconInfo(hIcon, ref ic);
                ic.fIcon = false;
                ic.xHotspot = (uint)hotSpot.X;
                ic.yHotspot = (uint)hotSpot.Y;
                hCursor = CreateIconIndirect(ref ic);
                return new Cursor(hCursor);
            }
            finally {
                // CreateIconIndirect copies the bitmaps, so the temporary icon and both bitmaps
                // can be freed here whether or not the cursor was created.
                DestroyIcon(hIcon);
                DeleteObject(ic.hbmColor);
                DeleteObject(ic.hbmMask);
            }
        }
    }
}
