/*
 * Reads a local file in chunks. The path is converted with ToLocalPath and the size is read once
 * at construction; a file that cannot be inspected leaves Size at 0 without recording an error.
 * The file is opened on the first Read. A lock guards the handle, the cancel flag and the last
 * error, so Cancel and Close may be called from another thread.
 */
using Lib;
using System;
using System.IO;

namespace fennerix
{
    class LocalFileStorageReadStream : StorageReadStream
    {
        private readonly string m_path;
        private FileStream m_fileStream = null;
        private long m_size;
        private bool m_canceled;
        private StorageError m_lastError;
        private readonly object m_mutex = new object();

        public LocalFileStorageReadStream(string path)
        {
            m_path = LocalFileStorageItem.ToLocalPath(path);
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(m_path);
                m_size = fileInfo.Length;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Once cancelled, a Canceled error is reported in place of any stored error.
        /// </summary>
        public StorageError LastError
        {
            get
            {
                StorageError e = null;
                lock (m_mutex)
                {
                    if (m_canceled)
                    {
                        e = new StorageError(StorageErrorNS.Code.Canceled, "");
                    }
                    else
                    {
                        e = m_lastError;
                    }
                }
                return e;
            }
        }

        public StorageItem AssociatedStorageItem
        {
            get
            {
                return null;
            }
        }

        public long Size
        {
            get
            {
                return m_size;
            }
        }

        /// <summary>
        /// The handle is opened and the cancel flag checked under the lock, but the read itself
        /// happens outside it. The returned Data covers only the bytes actually read: asking for
        /// 4096 with 1000 left gives length 1000, and at end of file the length is 0.
        /// </summary>
        public Data Read(int length)
        {
            FileStream fileStream = null;

            lock (m_mutex)
            {
                if (m_fileStream == null)
                {
                    OpenFile();
                }

                if (m_canceled)
                {
                    throw new StorageError(StorageErrorNS.Code.Canceled, "");
                }

                fileStream = m_fileStream;
            }

            var bytes = new byte[length];
            length = fileStream.Read(bytes, 0, length);

            return new Data(bytes, 0, length);
        }

        public void Close()
        {
            lock (m_mutex)
            {
                if (m_fileStream != null)
                {
                    m_fileStream.Close();
                    m_fileStream = null;
                }
            }
        }

        /// <summary>
        /// Only sets the flag: the next Read throws Canceled, while an open handle stays open until
        /// Close or Cleanup.
        /// </summary>
        public void Cancel()
        {
            lock (m_mutex)
            {
                m_canceled = true;
            }
        }

        public void Cleanup()
        {
            m_fileStream?.Dispose();
        }

        /// <summary>
        /// The failure is kept for LastError, and the original exception is rethrown to the reader.
        /// </summary>
        private void OpenFile()
        {
            try
            {
                m_fileStream = new FileStream(m_path, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e)
            {
                m_lastError = new StorageError(StorageErrorNS.Code.FileCreationError, e.Message);
                throw;
            }
        }
    }
}
