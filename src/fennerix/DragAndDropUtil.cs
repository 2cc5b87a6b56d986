/*
 * Starts a drag-and-drop operation either through a WinForms control or directly through OLE
 * DoDragDrop with a DropSource. Both paths trace the result with the current thread ID.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using static Win32;

namespace fennerix
{
    /// <summary>
    /// Drag And Drop 関連ユーティリティ。 
    /// </summary>
    internal class DragAndDropUtil
    {
        #region DWORD dwEffect

        /// <summary>
        /// These have the same bit values as the WinForms DragDropEffects flags, so the second Do
        /// can cast effects, and the effect it returns, straight between the two types.
        /// </summary>
        private const uint DROPEFFECT_NONE   = 0;
        private const uint DROPEFFECT_COPY   = 1;
        private const uint DROPEFFECT_MOVE   = 2;
        private const uint DROPEFFECT_LINK   = 4;
        private const uint DROPEFFECT_SCROLL = 0x80000000;

        #endregion

        #region DragDrop Operation

        /// <summary>
        /// Drag And Drop 操作を開始します。
        /// </summary>
        public static System.Windows.Forms.DragDropEffects Do(System.Windows.Forms.Control control, System.Windows.Forms.IDataObject dataObject, System.Windows.Forms.DragDropEffects effects)
        {
            var result = control.DoDragDrop(dataObject, effects);
            Trace.WriteLine(String.Format("{0}:DoDragDrop result = {1:X} {2}",
                System.Threading.Thread.CurrentThread.ManagedThreadId, result, effects));
            return result;
        }

        /// <summary>
        /// Drag And Drop 操作を開始します。
        /// </summary>
        public static System.Windows.Forms.DragDropEffects Do(System.Windows.Forms.IDataObject dataObject, System.Windows.Forms.DragDropEffects effects)
        {
            var dropSource = new DropSource();
            var pdwEffect = DROPEFFECT_NONE;
            // dataObject must also implement the COM IDataObject for this cast to succeed. The
            // HRESULT in result is only traced; the caller gets the effect OLE wrote to pdwEffect.
            var result = Win32.DoDragDrop((IDataObject)dataObject, dropSource, (uint)effects, out pdwEffect);
            Trace.WriteLine(String.Format("{0}:DoDragDrop result = {1:X} {2}",
                System.Threading.Thread.CurrentThread.ManagedThreadId, result, pdwEffect));
            return (System.Windows.Forms.DragDropEffects)pdwEffect;
        }

        #endregion
    }
}
