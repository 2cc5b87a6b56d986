/*
 * Declares the Windows constants, P/Invoke signatures and the SHFILEINFO struct the program calls,
 * plus two helpers that turn an HRESULT into a COMException. Throw always throws, while
 * ThrowIfFailed throws only for negative values, so success codes such as S_FALSE pass through it.
 * The shell32 section serves icon and type-name lookups, the ole32 section clipboard,
 * drag-and-drop and STGMEDIUM copying and freeing, and the kernel32 section global memory handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using fennerix;

/// <summary>
/// Windows API の宣言（user32, gdi32, kernel32, shell32, ole32）。
/// </summary>
static class Win32
{
    #region HRESULT

    /// <summary>
    /// Both S_OK and S_FALSE are successes, so ThrowIfFailed lets either through.
    /// </summary>
    public const int S_OK = 0;
    public const int S_FALSE = 1;
    /// <summary>
    /// The hex literals exceed int's range, so unchecked casts keep their bit patterns as negative
    /// numbers.
    /// </summary>
    public const int E_NOTIMPL = unchecked((int)0x80004001);
    public const int E_FAIL = unchecked((int)0x80004005);

    /// <summary>
    /// Data-object errors for unsupported FORMATETC fields.
    /// </summary>
    public const int DV_E_FORMATETC = unchecked((int)0x80040064);
    public const int DV_E_DVTARGETDEVICE = unchecked((int)0x80040065);
    public const int DV_E_LINDEX = unchecked((int)0x80040068);
    public const int DV_E_TYMED = unchecked((int)0x80040069);
    public const int DV_E_CLIPFORMAT = unchecked((int)0x8004006A);
    public const int DV_E_DVASPECT = unchecked((int)0x8004006B);

    /// <summary>
    /// Success codes with the high bit clear, so ThrowIfFailed does not throw for them.
    /// </summary>
    public const int DRAGDROP_S_DROP = 0x00040100;
    public const int DRAGDROP_S_CANCEL = 0x00040101;
    public const int DRAGDROP_S_USEDEFAULTCURSORS = 0x00040102;

    #endregion

    #region FILEDESCRIPTOR.dwFlags / dwFileAttributes

    /// <summary>
    /// Flags telling which FILEDESCRIPTOR fields hold valid data.
    /// </summary>
    public const uint FD_ATTRIBUTES = 0x00000004;
    public const uint FD_CREATETIME = 0x00000008;
    public const uint FD_ACCESSTIME = 0x00000010;
    public const uint FD_WRITESTIME = 0x00000020;
    public const uint FD_FILESIZE = 0x00000040;
    public const uint FD_PROGRESSUI = 0x00004000;
    public const uint FD_UNICODE = 0x80000000;

    /// <summary>
    /// Passed with SHGFI_USEFILEATTRIBUTES so the shell answers from these attributes without
    /// opening any file.
    /// </summary>
    public const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
    public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

    #endregion

    #region Messages / keys / parameters

    public const int LVM_GETHEADER = 0x1000 + 31;
    /// <summary>
    /// HDM_GETITEM and HDM_SETITEM are the wide-character forms, matching SendMessageW.
    /// </summary>
    public const int HDM_GETITEM = 0x1200 + 11; // HDM_GETITEMW
    public const int HDM_SETITEM = 0x1200 + 12; // HDM_SETITEMW

    public const uint MK_LBUTTON = 0x0001;

    public const uint SPI_GETFONTSMOOTHING = 0x004A;

    #endregion

    /// <summary>
    /// ごみ箱の CLSID（CFSTR_TARGETCLSID で渡される）。
    /// </summary>
    public static readonly Guid CLSID_RecycleBin = new Guid("645FF040-5081-101B-9F08-00AA002F954E");

    #region HRESULT helpers

    /// <summary>
    /// Always throws, also for success codes such as DRAGDROP_S_CANCEL, so a COM caller gets hr
    /// back as the method's result.
    /// </summary>
    public static void Throw(int hr)
    {
        // The empty message leaves only the HRESULT; COM interop hands the exception's HResult
        // back to the COM caller.
        throw new COMException("", hr);
    }

    /// <summary>
    /// Throws only for failure codes (negative HRESULTs).
    /// </summary>
    public static void ThrowIfFailed(int hr)
    {
        // Negative means the severity bit is set.
        if (hr < 0)
        {
            Throw(hr);
        }
    }

    #endregion

    #region user32

    /// <summary>
    /// SetLastError lets callers read the Win32 error through Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "RegisterClipboardFormatW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern uint RegisterClipboardFormat(string lpszFormat);

    [DllImport("user32.dll", EntryPoint = "GetClipboardFormatNameW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int GetClipboardFormatName(int format, StringBuilder lpszFormatName, int cchMaxCount);

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref int pvParam, uint fWinIni);

    [DllImport("user32.dll")]
    public static extern short GetKeyState(int nVirtKey);

    /// <summary>
    /// Two overloads of one entry point: one with plain pointers, one that marshals an HDITEM by
    /// reference for header item calls.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, ref HDITEM lParam);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetIconInfo(IntPtr hIcon, ref ICONINFO piconinfo);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr CreateIconIndirect(ref ICONINFO piconinfo);

    /// <summary>
    /// Icons from SHGetFileInfo with SHGFI_ICON and from ImageList_GetIcon belong to the caller and
    /// are freed with this.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DestroyIcon(IntPtr hIcon);

    #endregion

    #region gdi32

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DeleteObject(IntPtr hObject);

    #endregion

    #region kernel32

    /// <summary>
    /// UIntPtr makes the size pointer-sized in both 32-bit and 64-bit processes.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr GlobalSize(IntPtr hMem);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr GlobalLock(IntPtr hMem);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GlobalUnlock(IntPtr hMem);

    #endregion

    #region ole32

    /// <summary>
    /// These ole32 calls return their HRESULT as int instead of throwing; callers check it
    /// themselves.
    /// </summary>
    [DllImport("ole32.dll")]
    public static extern int DoDragDrop(IDataObject pDataObj, IDropSource pDropSource, uint dwOKEffects, out uint pdwEffect);

    [DllImport("ole32.dll")]
    public static extern int OleGetClipboard(out IDataObject ppDataObj);

    [DllImport("ole32.dll")]
    public static extern int OleSetClipboard(IDataObject pDataObj);

    /// <summary>
    /// Returns a new handle owned by the caller, or zero on failure.
    /// </summary>
    [DllImport("ole32.dll")]
    public static extern IntPtr OleDuplicateData(IntPtr hSrc, short cfFormat, uint uiFlags);

    /// <summary>
    /// Frees the medium's contents, or releases pUnkForRelease instead when it is set.
    /// </summary>
    [DllImport("ole32.dll")]
    public static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

    #endregion

    #region shell32 / comctl32

    /// <summary>
    /// Returns zero on failure, which SHFileInfo checks before reading the struct.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "SHGetFileInfoW", CharSet = CharSet.Unicode)]
    public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

    /// <summary>
    /// On success ppvObj holds an IImageList pointer the caller must release.
    /// </summary>
    [DllImport("shell32.dll")]
    public static extern int SHGetImageList(int iImageList, ref Guid riid, out IntPtr ppvObj);

    [DllImport("comctl32.dll")]
    public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, uint flags);

    public const uint SHGFI_ICON = 0x000000100;
    public const uint SHGFI_TYPENAME = 0x000000400;
    public const uint SHGFI_SYSICONINDEX = 0x000004000;
    /// <summary>
    /// Zero, so this flag only documents the choice made against SHGFI_SMALLICON.
    /// </summary>
    public const uint SHGFI_LARGEICON = 0x000000000;
    public const uint SHGFI_SMALLICON = 0x000000001;
    public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;

    /// <summary>
    /// SHIL_EXTRALARGE is the 48-pixel list and SHIL_JUMBO the 256-pixel one, matching PixelSize in
    /// SHFileInfo.
    /// </summary>
    public const int SHIL_EXTRALARGE = 2;
    public const int SHIL_JUMBO = 4;
    public const uint ILD_TRANSPARENT = 0x00000001;
    public static readonly Guid IID_IImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");

    /// <summary>
    /// Sequential and Unicode to match the wide layout that SHGetFileInfoW fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// Fixed inline buffers of 260 and 80 characters, as in the native struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    #endregion
}
