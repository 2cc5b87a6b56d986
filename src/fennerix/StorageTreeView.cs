/*
 * Declares a TreeView subclass that starts with no border, and a StorageViewState class with no
 * members.
 */
using System.Windows.Forms;

namespace fennerix
{
    class StorageTreeView : TreeView
    {
        public StorageTreeView()
        {
            this.BorderStyle = BorderStyle.None;
        }
    }

    class StorageViewState
    {
        public StorageViewState()
        {
        }
    }
}
