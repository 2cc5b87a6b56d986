using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace fennerix
{
    /// <summary>
    /// シェルの IDataObjectAsyncCapability（非同期のドロップ・貼り付け）。
    /// </summary>
    [ComImport, Guid("3D8B0590-F691-11d2-8EA9-006097DF5BD4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IDataObjectAsyncCapability
    {
        /// <summary>
        /// Methods must stay in this order, because COM calls them by vtable slot.
        /// </summary>
        void SetAsyncMode([MarshalAs(UnmanagedType.Bool)] bool fDoOpAsync);

        [return: MarshalAs(UnmanagedType.Bool)]
        bool GetAsyncMode();

        void StartOperation(IBindCtx pbcReserved);

        [return: MarshalAs(UnmanagedType.Bool)]
        bool InOperation();

        /// <summary>
        /// Reports the operation's HRESULT and the drop effect that was finally done.
        /// </summary>
        void EndOperation(int hResult, IBindCtx pbcReserved, uint dwEffects);
    }
}
