/*
 * Copies a read stream into a local file through StorageStreamCopy and a
 * LocalFileStorageWriteStream created for the target path. Besides the completion passed to
 * Execute, the request carries two optional hooks from its creator. One is posted to the main
 * queue when Execute starts. The other is called with this request and the result just before that
 * completion. LocalFileStorageItem.Upload uses the second hook to record a download notice.
 */
using System;
using System.Threading.Tasks;

namespace fennerix
{
    class LocalFileUploadRequest : StorageLogHelper, StorageRequest
    {
        private readonly StorageReadStream m_stream;
        private readonly string m_streamName;
        private readonly string m_remotePath;
        private readonly StorageStreamCopy m_copy;

        private Action<LocalFileUploadRequest> m_execution;
        private Action<LocalFileUploadRequest, StorageError> m_completion;

        public LocalFileUploadRequest(StorageReadStream stream, string streamName,
            string remotePath,
            Action<LocalFileUploadRequest> execution,
            Action<LocalFileUploadRequest, StorageError> completion)
        {
            m_stream = stream;
            m_streamName = streamName;
            m_remotePath = remotePath;

            m_execution = execution;
            m_completion = completion;

            var fileStream =
                new LocalFileStorageWriteStream(m_remotePath, stream.Size);
            m_copy = new StorageStreamCopy(m_stream, fileStream);
        }

        #region StorageRequest

        public string DisplayName
        {
            get
            {
                var stringManager = StringManager.Instance;
                var stringMap = new Lib.StringMap
                {
                    { "@SRC", m_streamName },
                    { "@DST", m_remotePath }
                };

                var displayName = stringManager.Get(StringID.storageUploadRequest, stringMap);
                return displayName;
            }
        }

        /// <summary>
        /// Progress, Cancel and Cleanup are all delegated to the copy object.
        /// </summary>
        public double Progress => m_copy.Progress;

        public void Execute(Action<StorageError> completion)
        {
            var logString = LOG + ":upload " + m_streamName + " -> " + m_remotePath;
            logger.D(logString);

            // The copy runs on a pool thread. A StorageError keeps its code; any other exception
            // becomes FileCreationError with its message.
            Task.Run(() =>
            {
                StorageError error = null;
                try
                {
                    m_copy.Execute();
                }
                catch (StorageError e)
                {
                    error = e;
                }
                catch (Exception e)
                {
                    error = new StorageError(StorageErrorNS.Code.FileCreationError, e.Message);
                }

                // Both callbacks run on the main queue, the creator's hook first, so its effects
                // are in place when the caller hears of the result.
                DispatchQueue.Main.Async(() =>
                {
                    m_completion?.Invoke(this, error);
                    completion(error);
                });
            });

            // The start hook is posted from the calling thread right after the copy task is
            // started, not from the worker.
            DispatchQueue.Main.Async(() =>
            {
                if (m_execution != null)
                {
                    m_execution(this);
                }
            });
        }

        public void Cancel()
        {
            m_copy.Cancel();
        }

        public void Cleanup()
        {
            m_copy.Cleanup();
        }

        #endregion

        #region StorageLogHelper

        private readonly string LOG = Constants.LOCALFILE_LOG_TITLE;

        #endregion
    }
}
