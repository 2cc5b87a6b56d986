/*
 * Supplies display data for file lists: shell icons per extension and for folders, localized type
 * names, human-readable sizes and local date strings. Icons come from SHFileInfo and are wrapped
 * in ImageSet objects. These are kept in a shared static cache matched on extension, ignoring
 * case, and on icon size, so repeated lookups return the same ImageSet. The cache is a plain list
 * that is searched linearly and trimmed by removing its oldest entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace fennerix
{
    /// <summary>
    /// ファイルの情報を取得する.
    /// </summary>
    class FileInfo
    {
        /// <summary>
        /// アイコンに使う画像を取得する
        /// </summary>
        /// <param name="fileName">ファイル名（相対）</param>
        /// <param name="size">アイコンのサイズ</param>
        /// <returns>画像イメージ</returns>
        public static ImageSet IconImage(string fileName, IconSize size)
        {
            // Only the extension is used as the cache key, so every file with the same extension
            // shares one cached image.
            var extension = System.IO.Path.GetExtension(fileName);

            var cache = FindFromCache(extension, size);
            if (cache == null)
            {
                // newSize is passed by ref, so the ImageSet is built with whatever size
                // ExtensionIcon leaves in it. The cache entry is still keyed by the requested
                // size.
                var newSize = size;
                // The ImageSet constructor copies the icon into its own Bitmap, so the Icon can be
                // disposed at the end of this block.
                using (var icon = SHFileInfo.ExtensionIcon(extension, ref newSize))
                {
                    cache = new ImageSet(icon, newSize);
                    UpdateCache(extension, size, cache);
                }
            }
            return cache;
        }

        /// <summary>
        /// アイコンに使う画像を取得する.
        /// </summary>
        /// <param name="size">アイコンのサイズ</param>
        /// <returns>画像イメージ</returns>
        public static ImageSet FolderIconImage(IconSize size)
        {
            // "/" is the folder key: no extension contains it, so files without one keep their own.
            var cache = FindFromCache("/", size);
            if (cache == null)
            {
                using (var icon = SHFileInfo.FolderIcon(size))
                {
                    cache = new ImageSet(icon, size);
                    UpdateCache("/", size, cache);
                }
            }
            return cache;
        }

        /// <summary>
        /// ファイルのタイプ名を取得する．この文字列は言語設定によって変化する．
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>ファイルのタイプ名</returns>
        public static string TypeText(string fileName) => SHFileInfo.GetTypeText(fileName);

        // フォルダのタイプ名を取得する．
        public static string FolderTypeText(StorageItem storageItem = null) => storageItem?.Parent?.FolderOption?.DisplayName ?? StringManager.Instance.Get(StringID.folder);

        // サイズの文字列を取得する（単位付）．単位は1024の倍数（KB / MB / GB / TB / PB / EB / ZB / YB）．
        public static string Text(long size)
        {
            // Sizes from 1 to 1023 are raised to 1024, and so are negative ones, so they all show
            // as "1 KB". Zero stays "0 KB".
            var g = 1024.0;
            var max = (size == 0) ? 0 : Math.Max(g, size);
            // Example: 1536 gives pow 1 and Ceiling(1.5) = 2, so "2 KB". 5,000,000 gives pow 2 and
            // Ceiling(4.77) = 5, so "5 MB".
            var pow = (int)((max == 0) ? 0 : Math.Log(max) / Math.Log(g));
            // Indexes 0 and 1 both read KB because pow is 0 only for a size of zero, which becomes
            // "0 KB".
            string[] units = { "KB", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            // Min keeps the computed power inside the unit table.
            var unit = units[Math.Min(pow, units.Count() - 1)];
            return $"{(int)Math.Ceiling(max / Math.Pow(g, pow))} {unit}";
        }

        // 作成日時 or 修正日時を文字列で取得する
        public static string Text(DateTimeOffset date)
        {
            var format = StringManager.Instance.Get(StringID.dateTimeFormat);
            // The date is converted to local time, then formatted with the localized pattern from
            // StringManager.
            return date.ToLocalTime().ToString(format);
        }

        /// ファイルアイコンのキャッシュのための構造体
        private struct ImageSetCacheEntry
        {
            public string extension;    // 拡張子
            public IconSize iconSize;   // アイコンのサイズ
            public ImageSet imageSet;   // アイコンのマルチ解像度画像セット
        }

        /// ファイルアイコンのキャッシュ
        private static List<ImageSetCacheEntry> m_imageSetCache = new List<ImageSetCacheEntry>();

        /// キャッシュから画像を探索
        private static ImageSet FindFromCache(string extension, IconSize iconSize)
        {
            for (int i = 0; i < m_imageSetCache.Count; i++)
            {
                var entry = m_imageSetCache[i];
                // Both sides are lower-cased on every probe, so ".TXT" and ".txt" share one entry.
                if (entry.extension.ToLower() == extension.ToLower() &&
                    entry.iconSize == iconSize)
                {
                    return entry.imageSet;
                }
            }
            return null;
        }

        /// キャッシュを更新
        private static void UpdateCache(string extension, IconSize iconSize, ImageSet imageSet)
        {
            var entry = new ImageSetCacheEntry();
            entry.extension = extension;
            entry.iconSize = iconSize;
            entry.imageSet = imageSet;
            m_imageSetCache.Add(entry);

            // Once the list grows past 1000 the oldest entry is dropped, so at most 1000 remain. A
            // hit never moves an entry, so eviction is by insertion order, not by recent use.
            if (1000 < m_imageSetCache.Count)
            {
                m_imageSetCache.RemoveAt(0);
            }
        }
    }
}
