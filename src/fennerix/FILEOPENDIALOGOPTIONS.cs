using System;

namespace fennerix
{
    /// <summary>
    /// IFileDialog options (only those this program sets).
    /// </summary>
    [Flags]
    enum FILEOPENDIALOGOPTIONS : uint
    {
        FOS_PICKFOLDERS = 0x00000020,
    }
}
