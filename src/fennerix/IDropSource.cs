using System;
using System.Runtime.InteropServices;

namespace fennerix
{
    /// <summary>
    /// OLE の IDropSource。
    /// </summary>
    [ComImport, Guid("00000121-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IDropSource
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing, so success codes like
        /// DRAGDROP_S_DROP reach OLE.
        /// </summary>
        [PreserveSig]
        int QueryContinueDrag([MarshalAs(UnmanagedType.Bool)] bool fEscapePressed, uint grfKeyState);

        [PreserveSig]
        int GiveFeedback(uint dwEffect);
    }
}
