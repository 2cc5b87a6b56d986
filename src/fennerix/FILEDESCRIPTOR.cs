/*
 * Lays out, in sequential Unicode order, the native structures of the file descriptor and drop
 * file clipboard formats, so that a block of global memory can be read or written field by field.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace fennerix
{
    /// <summary>
    /// CFSTR_FILEDESCRIPTORW の 1 項目（FILEDESCRIPTORW）。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct FILEDESCRIPTOR
    {
        public uint dwFlags;
        public Guid clsid;
        public Size sizel;
        public Point pointl;
        public uint dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        /// <summary>
        /// The file size is split into two 32-bit halves; the full size is nFileSizeHigh shifted
        /// left by 32 plus nFileSizeLow.
        /// </summary>
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        /// <summary>
        /// ByValTStr with SizeConst 260 embeds a fixed array of 260 UTF-16 characters in the
        /// struct, so a longer name does not fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
    }

    /// <summary>
    /// CFSTR_FILEDESCRIPTORW の先頭（FILEGROUPDESCRIPTORW）。cItems 個の FILEDESCRIPTOR が続く。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct FILEGROUPDESCRIPTOR
    {
        public uint cItems;
        /// <summary>
        /// Only the first item is declared; each further item follows it in memory at the size of
        /// FILEDESCRIPTOR.
        /// </summary>
        public FILEDESCRIPTOR fgd;
    }

    /// <summary>
    /// CF_HDROP の先頭。pFiles の位置からファイル名の一覧が続く。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct DROPFILES
    {
        /// <summary>
        /// Byte offset from the start of this struct to the list of file names.
        /// </summary>
        public int pFiles;
        public Point pt;
        public int fNC;
        /// <summary>
        /// Non-zero when the file names are UTF-16.
        /// </summary>
        public int fWide;
    }
}
