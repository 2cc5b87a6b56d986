/*
 * Copies one local file into a caller-supplied write stream. The constructor wraps the path in a
 * LocalFileStorageReadStream, takes its Size for the log line and pairs it with the destination in
 * a StorageStreamCopy. That copy object also supplies Progress and receives Cancel and Cleanup.
 * Execute runs the copy on a pool thread and posts the result to the main queue.
 */
using System;
using System.Threading.Tasks;

namespace fennerix
{
    class LocalFileDownloadRequest : StorageLogHelper, StorageRequest
    {
        private readonly string m_remotePath;
        private readonly long m_remoteSize;
        private StorageWriteStream m_stream;
        private readonly string m_streamName;
        private readonly StorageStreamCopy m_copy;

        public LocalFileDownloadRequest(string remotePath, StorageWriteStream stream, string streamName)
        {
            var readStream = new LocalFileStorageReadStream(remotePath);
            m_remotePath = remotePath;
            m_remoteSize = readStream.Size;
            m_stream = stream;
            m_streamName = streamName;
            m_copy = new StorageStreamCopy(readStream, m_stream);
        }

        #region StorageRequest

        public string DisplayName
        {
            get
            {
                var stringManager = StringManager.Instance;
                var stringMap = new Lib.StringMap
                {
                    { "@SRC", m_remotePath },
                    { "@DST", m_streamName },
                };

                var displayName = stringManager.Get(StringID.storageDownloadRequest, stringMap);
                return displayName;
            }
        }

        public double Progress
        {
            get
            {
                return m_copy.Progress;
            }
        }

        /// <summary>
        /// On success the write stream is closed so the copy is finalised. A StorageError from the
        /// copy cancels the write stream and is passed on unchanged. Any other exception becomes a
        /// FileCreationError carrying its message.
        /// </summary>
        public void Execute(Action<StorageError> completion)
        {
            var logString = $"{LOG}:download {m_remotePath}[{m_remoteSize}] -> {m_streamName}";
            logger.D(logString);

            Task.Run(() =>
            {
                StorageError storageError = null;
                try
                {
                    m_copy.Execute();
                    m_stream.Close();
                }
                catch (StorageError error)
                {
                    m_stream.Cancel();
                    storageError = error;
                }
                catch (Exception e)
                {
                    storageError = new StorageError(StorageErrorNS.Code.FileCreationError, e.Message);
                }
                // The reference is dropped whatever the outcome, so this request no longer touches
                // the stream after reporting.
                m_stream = null;

                // The completion is only ever invoked from the main queue, never from the copy
                // thread.
                DispatchQueue.Main.Async(() =>
                {
                    completion(storageError);
                });
            });
        }

        public void Cancel()
        {
            m_copy.Cancel();
        }

        public void Cleanup()
        {
            m_copy?.Cleanup();
        }

        #endregion

        #region StorageLogHelper

        private readonly string LOG = Constants.LOCALFILE_LOG_TITLE;

        #endregion
    }
}
