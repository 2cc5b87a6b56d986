using System;
using System.IO;

namespace fennerix
{
    /// <summary>
    /// Deletes one local file or folder. Progress only jumps from 0 to 100, and the request cannot be
    /// cancelled once started.
    /// </summary>
    class LocalFileDeleteRequest : StorageLogHelper, StorageRequest
    {
        private readonly string m_path;
        private bool m_completed = false;

        public LocalFileDeleteRequest(string path)
        {
            // Converts the storage-style path, such as "/C:/dir/a.txt", into a Windows path, such
            // as "C:\dir\a.txt".
            m_path = LocalFileStorageItem.ToLocalPath(path);
        }

        #region StorageRequest

        public string DisplayName
        {
            get
            {
                var stringManager = StringManager.Instance;
                var stringMap = new Lib.StringMap
                {
                    { "@TARGET", m_path },
                };

                var displayName = stringManager.Get(StringID.storageDeleteRequest, stringMap);
                return displayName;
            }
        }

        public double Progress
        {
            get
            {
                if (!m_completed)
                {
                    return 0;
                }
                return 100;
            }
        }

        public void Execute(Action<StorageError> completion)
        {
            var logString = LOG + ":delete folder " + m_path;
            logger.D(logString);

            StorageError storageError = null;
            try
            {
                // Runs synchronously on the calling thread; only the completion is deferred to the
                // main queue. A folder is deleted with its contents.
                if (Directory.Exists(m_path)) Directory.Delete(m_path, true); else File.Delete(m_path);
            }
            catch (Exception e)
            {
                storageError = new StorageError(StorageErrorNS.Code.FileCreationError, e.Message);
            }

            // The completed flag is set on the main queue just before the callback, so Progress
            // reads 100 only once the caller is notified.
            DispatchQueue.Main.Async(() =>
            {
                m_completed = true;
                completion(storageError);
            });
        }

        public void Cancel()
        {
        }

        public void Cleanup()
        {
        }

        #endregion

        #region StorageLogHelper

        private readonly string LOG = Constants.LOCALFILE_LOG_TITLE;

        #endregion
    }
}
