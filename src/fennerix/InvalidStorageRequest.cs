/*
 * A StorageRequest that always fails: Execute does no work and posts the stored error,
 * NetworkError "invalid request" by default, on the main queue. Progress reads 100 once that has
 * run.
 */
using System;

namespace fennerix {
  class InvalidStorageRequest : StorageRequest {
    readonly StorageError m_storageError;
    bool m_completed;

    public InvalidStorageRequest(StorageError storageError = null) {
      this.m_storageError = storageError ?? new StorageError(StorageErrorNS.Code.NetworkError, "invalid request");
    }
    public string DisplayName { get { return "invalid request"; } }
    public double Progress { get { return m_completed ? 100.0 : 0.0; } }
    public void Execute(Action<StorageError> completion) {
      DispatchQueue.Main.Async(delegate() {
        m_completed = true;
        completion(this.m_storageError);
      });
    }
    /// <summary>
    /// There is no work to cancel or clean up.
    /// </summary>
    public void Cancel() {
    }
    public void Cleanup() {
    }
  }
}
