using System;
using System.Runtime.InteropServices;

namespace fennerix 
{
	/// <summary>
	/// Field order, the 4-byte BOOL and the natural alignment of the handles must match the native
	/// ICONINFO layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ICONINFO {
	    [MarshalAs(UnmanagedType.Bool)]
	    public bool fIcon;
	    public UInt32 xHotspot;
	    public UInt32 yHotspot;
	    public IntPtr hbmMask;
	    public IntPtr hbmColor;
	}
}
