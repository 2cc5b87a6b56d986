/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using System.Windows.Forms;

namespace fennerix
{
    class StorageFormState
    {
        public StorageFormState()
        {
        }
    }
}
