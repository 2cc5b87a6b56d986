namespace fennerix.StorageErrorNS
{
  /// <summary>
  /// Why a storage request failed. Success is member 0: no error, and no message in StringManager.
  /// </summary>
  enum Code
  {
    Success,
    Canceled,
    LoginFailed,
    InvalidSession,
    QuotaExceeded,
    NetworkError,
    FileCreationError,
    InvalidPath,
    FileOrFolderRemoved,
    DuplicateNewName
  }
}
