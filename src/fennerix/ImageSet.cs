/*
 * Holds one image at a base size and hands out copies scaled to a display scale factor. It is
 * built either from three bitmaps meant for 1x, 2x and 3x, with the closest one chosen by scale,
 * or from a single icon converted to a bitmap. Current resizes with the high-quality settings of
 * DrawContext.Initialize. It caches only the most recent scale and its result, so switching back
 * and forth between two scales resizes every time.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// マルチ解像度対応の画像集合
    /// 1x, 2x, 3x のいずれかを選択して取得できる.
    /// 適した解像度の素材が無ければ自動的に補間する.
    /// </summary>
    class ImageSet
    {
        /// <summary>
        /// The size at scale 1. Scaled output is this size multiplied by the scale, truncated.
        /// </summary>
        private Size m_size;
        private Bitmap[] m_bitmaps;
        private Bitmap m_icon;

        // get image scaled cache
        private SizeF m_scaledCache;
        private Bitmap m_scaledCacheBitmap;

        /// <summary>
        /// 素材から生成する
        /// </summary>
        /// <param name="x1">倍率1の画像</param>
        /// <param name="x2">倍率2の画像</param>
        /// <param name="x3">倍率3の画像</param>
        public ImageSet(Bitmap x1, Bitmap x2, Bitmap x3)
        {
            m_size = x1.Size;
            m_bitmaps = new Bitmap[] { x1, x2, x3 };
        }

        /// <summary>
        /// Icon から生成する
        /// </summary>
        /// <param name="icon">Icon</param>
        /// <param name="iconSize">アイコンサイズ</param>
        public ImageSet(Icon icon, IconSize iconSize)
        {
            // Any IconSize value not listed below falls back to 32.
            int size = 32;
            switch (iconSize)
            {
                case IconSize.Small: size = 16; break;
                case IconSize.Middle: size = 32; break;
                case IconSize.Large: size = 48; break;
                case IconSize.ExtraLarge: // 256 if not specified
                    size = 256;
                    // adjust high dpi cache.
                    using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        // The base of 256 is divided by the screen DPI over DEFAULT_DPI, truncated
                        // to an integer. A factor of 2 gives 128, while 1.5 truncates to 1 and
                        // leaves 256.
                        size /= (int)(graphics.DpiX / Constants.DEFAULT_DPI);
                    }
                    break;
            }
            m_size = new Size(size, size);
            m_icon = icon.ToBitmap();
        }

        /// <summary>
        /// 現在の画像を取得する.
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        public Image Current(SizeF scale)
        {
            // m_scaledCache starts as an empty SizeF, so the first call with a real scale always
            // resizes.
            if (scale == m_scaledCache)
            {
                return m_scaledCacheBitmap;
            }

            // The size is truncated: a 16-pixel base at scale 1.3 gives 20, not 20.8.
            var newSize = new Size((int)(m_size.Width * scale.Width), (int)(m_size.Height * scale.Height));
            if (m_bitmaps != null)
            {
                var bitmap = m_bitmaps[0];
                // Both axes must pass the threshold. Scale 2.5 picks the 3x bitmap, 1.5 or exactly
                // 2 picks the 2x one, and 1 or below picks 1x.
                if (2 < scale.Width && 2 < scale.Height)
                {
                    bitmap = m_bitmaps[2];
                }
                else if (1 < scale.Width && 1 < scale.Height)
                {
                    bitmap = m_bitmaps[1];
                }

                m_scaledCacheBitmap = Resize(bitmap, newSize);
            }
            else
            {
                m_scaledCacheBitmap = Resize(m_icon, newSize);
            }

            m_scaledCache = scale;

            return m_scaledCacheBitmap;
        }

        /// <summary>
        /// 現在の画像を取得する.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public Image Current(Control control)
        {
            return Current(control.GetCurrentScale());
        }

        /// <summary>
        /// 画像の大きさを返す.
        /// </summary>
        public Size Size => m_size;

        public Size CalcSize(SizeF dpiScale)
        {
            var size = Size;
            // This uses the same truncating arithmetic as Current, so the result matches the pixel
            // size that Current produces.
            size.Width = (int)(size.Width * dpiScale.Width);
            size.Height = (int)(size.Height * dpiScale.Height);
            return size;
        }

        private Bitmap Resize(Bitmap bitmap, Size newSize)
        {
            // The 32-bit ARGB format keeps the alpha channel, so transparent areas of the source
            // stay transparent in the copy.
            var resized = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(resized))
            {
                // 画質を優先する．
                DrawContext.Initialize(g);
                // リサイズ & 描画．
                g.DrawImage(bitmap, 0, 0, newSize.Width, newSize.Height);
            }
            return resized;
        }
    }
}
