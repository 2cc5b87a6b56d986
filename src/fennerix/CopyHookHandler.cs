using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace fennerix
{
    /// <summary>
    /// The copy-hook shell extension (StorageItemsDataObject.ICopyHookHandler). It is installed
    /// apart from this program; where its class is not registered, creating it fails and the data
    /// object uses the file descriptor formats instead.
    /// </summary>
    [ComImport, Guid("F4AB92F4-F125-43D9-923A-7DA0DD99088A"), ClassInterface(ClassInterfaceType.None)]
    class CopyHookHandler : StorageItemsDataObject.ICopyHookHandler
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool IsAvaliable();
    }
}
