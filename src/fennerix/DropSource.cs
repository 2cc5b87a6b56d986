/*
 * Answers the system's polling during a drag started by this program. Escape cancels, releasing
 * the left mouse button drops, and otherwise the drag continues. Cursor feedback is left to the
 * system defaults.
 */
using System.Runtime.InteropServices.ComTypes;

namespace fennerix
{
    /// <summary>
    /// IDropSource の実装．
    /// http://msdn.microsoft.com/ja-jp/library/cc835375.aspx
    /// </summary>
    class DropSource : IDropSource
    {
        // implements of IDropSource
        public int QueryContinueDrag(bool fEscapePressed, uint grfKeyState)
        {
            if (fEscapePressed)
            {
                return Win32.DRAGDROP_S_CANCEL;
            }
            else if ((grfKeyState & Win32.MK_LBUTTON) == 0)
            {
                return Win32.DRAGDROP_S_DROP;
            }
            return Win32.S_OK;
        }

        public int GiveFeedback(uint dwEffect)
        {
            return Win32.DRAGDROP_S_USEDEFAULTCURSORS;
        }
    }
}
