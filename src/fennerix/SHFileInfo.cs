using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace fennerix
{
    /// <summary>
    /// シェルからファイルの種類のアイコン・名前を取得する。
    /// </summary>
    static class SHFileInfo
    {
        /// <summary>
        /// The icon the shell shows for files with this extension. When the 256-pixel image list
        /// is not available, the 48-pixel one is used and size becomes Large.
        /// </summary>
        public static Icon ExtensionIcon(string extension, ref IconSize size)
        {
            return ShellIcon("file" + extension, Win32.FILE_ATTRIBUTE_NORMAL, ref size);
        }

        /// <summary>
        /// The shell's folder icon.
        /// </summary>
        public static Icon FolderIcon(IconSize size)
        {
            return ShellIcon("folder", Win32.FILE_ATTRIBUTE_DIRECTORY, ref size);
        }

        /// <summary>
        /// The shell's type name for the file ("Text Document", ...); empty when the shell has
        /// none.
        /// </summary>
        public static string GetTypeText(string fileName)
        {
            var info = new Win32.SHFILEINFO();
            if (Win32.SHGetFileInfo(fileName, Win32.FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info),
                    Win32.SHGFI_TYPENAME | Win32.SHGFI_USEFILEATTRIBUTES) == IntPtr.Zero)
            {
                return "";
            }
            return info.szTypeName ?? "";
        }

        /// <summary>
        /// Small and Middle come from SHGetFileInfo, Large and ExtraLarge from the system image
        /// lists. If the shell gives no icon, the application icon is used at the requested size.
        /// </summary>
        private static Icon ShellIcon(string path, uint attributes, ref IconSize size)
        {
            var hIcon = IntPtr.Zero;
            var info = new Win32.SHFILEINFO();
            var cbInfo = (uint)Marshal.SizeOf(info);
            if (size == IconSize.Small || size == IconSize.Middle)
            {
                var flags = Win32.SHGFI_ICON | Win32.SHGFI_USEFILEATTRIBUTES |
                    (size == IconSize.Small ? Win32.SHGFI_SMALLICON : Win32.SHGFI_LARGEICON);
                if (Win32.SHGetFileInfo(path, attributes, ref info, cbInfo, flags) != IntPtr.Zero)
                {
                    hIcon = info.hIcon;
                }
            }
            else if (Win32.SHGetFileInfo(path, attributes, ref info, cbInfo, Win32.SHGFI_SYSICONINDEX | Win32.SHGFI_USEFILEATTRIBUTES) != IntPtr.Zero)
            {
                var iid = Win32.IID_IImageList;
                IntPtr imageList;
                var hr = Win32.SHGetImageList(size == IconSize.ExtraLarge ? Win32.SHIL_JUMBO : Win32.SHIL_EXTRALARGE, ref iid, out imageList);
                if (hr != Win32.S_OK && size == IconSize.ExtraLarge)
                {
                    size = IconSize.Large;
                    hr = Win32.SHGetImageList(Win32.SHIL_EXTRALARGE, ref iid, out imageList);
                }
                if (hr == Win32.S_OK)
                {
                    // An IImageList pointer is also a valid HIMAGELIST for the comctl32 calls.
                    hIcon = Win32.ImageList_GetIcon(imageList, info.iIcon, Win32.ILD_TRANSPARENT);
                    Marshal.Release(imageList);
                }
            }
            if (hIcon == IntPtr.Zero)
            {
                var pixels = PixelSize(size);
                return new Icon(SystemIcons.Application, pixels, pixels);
            }
            // The clone owns its own copy, so the shell's handle can be destroyed here.
            using (var icon = Icon.FromHandle(hIcon))
            {
                var result = (Icon)icon.Clone();
                Win32.DestroyIcon(hIcon);
                return result;
            }
        }

        private static int PixelSize(IconSize size)
        {
            switch (size)
            {
                case IconSize.Small: return 16;
                case IconSize.Large: return 48;
                case IconSize.ExtraLarge: return 256;
                default: return 32;
            }
        }
    }
}
