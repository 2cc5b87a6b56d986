using System;
using System.Runtime.InteropServices;

namespace fennerix
{
    /// <summary>
    /// Shell classes created with new (CoCreateInstance).
    /// </summary>
    static class CoClass
    {
        /// <summary>
        /// CLSID_FileOpenDialog; use it through IFileOpenDialog.
        /// </summary>
        [ComImport, Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
        public class FileOpenDialog
        {
        }
    }
}
