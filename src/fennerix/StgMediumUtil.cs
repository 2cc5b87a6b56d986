using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace fennerix
{
    /// <summary>
    /// STGMEDIUM の複製と解放。
    /// </summary>
    static class StgMediumUtil
    {
        /// <summary>
        /// Handles are duplicated with OleDuplicateData; stream and storage pointers are shared
        /// with one more reference. The copy owns its data (no pUnkForRelease).
        /// </summary>
        public static STGMEDIUM Copy(STGMEDIUM medium, short cfFormat)
        {
            var copy = new STGMEDIUM
            {
                tymed = medium.tymed,
                pUnkForRelease = null
            };
            switch (medium.tymed)
            {
                case TYMED.TYMED_HGLOBAL:
                case TYMED.TYMED_GDI:
                case TYMED.TYMED_MFPICT:
                case TYMED.TYMED_ENHMF:
                    copy.unionmember = Win32.OleDuplicateData(medium.unionmember, cfFormat, 0);
                    break;
                case TYMED.TYMED_ISTREAM:
                case TYMED.TYMED_ISTORAGE:
                    copy.unionmember = medium.unionmember;
                    Marshal.AddRef(medium.unionmember);
                    break;
                default:
                    throw new NotSupportedException();
            }
            return copy;
        }

        /// <summary>
        /// ReleaseStgMedium frees the handle or releases the interface, or hands the medium to
        /// pUnkForRelease when one is set.
        /// </summary>
        public static void Release(STGMEDIUM medium)
        {
            Win32.ReleaseStgMedium(ref medium);
        }
    }
}
