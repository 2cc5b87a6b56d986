using System;
using System.Runtime.InteropServices;

namespace fennerix 
{
	/// <summary>
	/// Field order and the 4-byte BOOL must match the native ICONINFO layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=4)]
	public struct ICONINFO {
	    [MarshalAs(UnmanagedType.Bool)]
	    public bool fIcon;
	    public UInt32 xHotspot;
	    public UInt32 yHotspot;
	    public IntPtr hbmMask;
	    public IntPtr hbmColor;
	}
}
