/*
 * Creates a local folder for a storage path. Execute works synchronously on the calling thread,
 * then posts the result to the main queue; a folder that already exists counts as success.
 */
using System;

namespace fennerix {
  class LocalFileCreateFolderRequest : StorageLogHelper, StorageRequest {
    readonly string m_path;
    bool m_completed;
    readonly string LOG = Constants.LOCALFILE_LOG_TITLE;

    public LocalFileCreateFolderRequest(string path) {
      // The path is converted at construction, so DisplayName and Execute both use the local form.
      m_path = LocalFileStorageItem.ToLocalPath(path);
    }
    public string DisplayName { get { 
        return StringManager.Instance.Get(StringID.storageCreateFolderRequest, new Lib.StringMap() { { "@SRC", m_path } }); 
      } 
    }
    public double Progress { get { return m_completed ? 100.0 : 0.0; } }
    public void Execute(Action<StorageError> completion) {
      string log = LOG + ":create folder " + m_path;
      logger.D(log);
      StorageError storageError = null;
      try {
        if (!System.IO.Directory.Exists(m_path)) {
          System.IO.Directory.CreateDirectory(m_path);
        }
        
      } catch (Exception ex) {
        // If creation threw but the folder exists anyway, for example because it was created
        // meanwhile, no error is reported.
        if (!(System.IO.Directory.Exists(m_path))) {
          storageError = new StorageError(StorageErrorNS.Code.FileCreationError, ex.Message);
        }
      }
      DispatchQueue.Main.Async(delegate() {
        m_completed = true;
        completion(storageError);
      });
    }
    public void Cancel() {
    }
    public void Cleanup() {
    }
  }
}
