/*
 * Writes incoming data to a local file, creating or truncating it on the first Write. A lock
 * shares the handle, the cancel flag and the last error between Write, Close and Cancel. Close
 * marks the file as finished. Cancel, Cleanup and the finalizer of an unfinished stream close the
 * handle and try to delete the partial file.
 */
using System;
using System.IO;
using System.Linq;

namespace fennerix
{
    class LocalFileStorageWriteStream : StorageLogHelper, StorageWriteStream
    {
        private readonly string m_path;
        private readonly long? m_size = null;
        private bool m_cancel;
        private FileStream m_fileStream = null;
        private bool m_succeeded;
        private StorageError m_lastError;

        private readonly object m_mutex = new object();

        public LocalFileStorageWriteStream(string path, long? size)
        {
            m_path = path;
            m_size = size;

            // Same conversion as ToLocalPath: the leading slash is dropped and slashes become
            // backslashes, on Windows only; elsewhere the path is kept as it is.
            if (System.IO.Path.DirectorySeparatorChar == '/') return;
            if (m_path.First() == '/')
            {
                m_path = m_path.Substring(1, m_path.Count() - 1);
            }

            m_path = m_path.Replace('/', '\\');
        }

        /// <summary>
        /// Runs when the stream is collected without a successful Close, so an abandoned transfer
        /// still tries to remove its partial file.
        /// </summary>
        ~LocalFileStorageWriteStream()
        {
            if (!m_succeeded)
            {
                Cancel();
            }
        }

        public StorageError LastError
        {
            get
            {
                StorageError e = null;
                lock (m_mutex)
                {
                    e = m_lastError;
                }
                return e;
            }
        }

        /// <summary>
        /// The file is created even for empty data, so a zero-byte transfer still leaves an empty
        /// file. After Cancel, every Write records a Canceled error as LastError and throws it.
        /// </summary>
        public void Write(Lib.Data data)
        {
            FileStream fileStream = null;

            lock (m_mutex)
            {
                if (m_cancel)
                {
                    m_lastError = new StorageError(StorageErrorNS.Code.Canceled, "");
                    throw m_lastError;
                }

                if (m_fileStream == null)
                {
                    CreateFileHandle();
                }

                fileStream = m_fileStream;
            }

            if (data.Length == 0)
            {
                return;
            }

            var bytes = data.Bytes;
            fileStream.Write(bytes, 0, bytes.Length);
        }


        /// <summary>
        /// Only a stream that actually opened a file counts as succeeded. Closing one that never
        /// wrote leaves m_succeeded false, so Cleanup will still run Cancel.
        /// </summary>
        public void Close()
        {
            lock (m_mutex)
            {
                if (m_fileStream != null)
                {
                    m_fileStream.Close();
                    m_fileStream = null;
                    m_succeeded = true;

                    var logString = "localfile:" + m_path + " closed";
                    logger.D(logString);
                }
            }
        }

        /// <summary>
        /// Acts only on the first call. If a file is open, it is closed and deleted, with deletion
        /// errors ignored. If nothing was opened yet, the flag alone makes later writes fail.
        /// </summary>
        public void Cancel()
        {
            lock (m_mutex)
            {
                if (!m_cancel)
                {
                    m_cancel = true;
                    if (m_fileStream != null)
                    {
                        m_fileStream.Close();
                        m_fileStream = null;

                        try
                        {
                            File.Delete(m_path);
                        }
                        catch (Exception)
                        {
                        }

                        var logString = "localfile:" + m_path + " canceled";
                        logger.D(logString);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels only when Close has not completed with an open file, so a finished file is kept.
        /// </summary>
        public void Cleanup()
        {
            if (m_succeeded)
                return;
            Cancel();
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file at the path. An open failure is stored as
        /// FileCreationError before the exception is rethrown.
        /// </summary>
        private void CreateFileHandle()
        {
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(m_path, FileMode.Create, FileAccess.Write);
            }
            catch (Exception e)
            {
                m_lastError = new StorageError(StorageErrorNS.Code.FileCreationError, e.Message);
                throw;
            }

            m_fileStream = fileStream;

            if (m_cancel)
            {
                m_lastError = new StorageError(StorageErrorNS.Code.Canceled, "");
                throw m_lastError;
            }
        }
    }
}
