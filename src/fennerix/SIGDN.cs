namespace fennerix
{
    /// <summary>
    /// IShellItem.GetDisplayName forms (only those this program asks for).
    /// </summary>
    enum SIGDN : uint
    {
        SIGDN_FILESYSPATH = 0x80058000,
    }
}
