using System;
using System.Runtime.InteropServices;

namespace fennerix
{
    /// <summary>
    /// ヘッダーコントロールの項目（HDM_GETITEMW / HDM_SETITEMW）。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct HDITEM
    {
        [Flags]
        public enum Mask : uint
        {
            /// <summary>
            /// With only this flag in mask, the control reads or writes fmt alone.
            /// </summary>
            Format = 0x0004, // HDI_FORMAT
        }

        [Flags]
        public enum Format : int
        {
            /// <summary>
            /// At most one of the sort flags should be set. With neither set, no sort arrow shows.
            /// </summary>
            SortDown = 0x0200, // HDF_SORTDOWN
            SortUp = 0x0400,   // HDF_SORTUP
        }

        public Mask mask;
        public int cxy;
        public IntPtr pszText;
        public IntPtr hbm;
        public int cchTextMax;
        public Format fmt;
        public IntPtr lParam;
        public int iImage;
        public int iOrder;
        /// <summary>
        /// The fields through state keep the struct at the size the header control expects.
        /// </summary>
        public uint type;
        public IntPtr pvFilter;
        public uint state;
    }
}
