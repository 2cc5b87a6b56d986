/*
 * Streams one storage item to the shell. The constructor posts the item's download to the main
 * queue with this object as its write target, and the download's Write calls queue byte chunks
 * that Read drains under one lock. A Close or Cancel from the download, or a Cancel from the
 * owner, ends the stream and wakes any waiting Read, which then returns the rest or fails. The
 * listener hears of the download's result and of Cleanup. Seeking only accepts the current
 * position, and writing through IStream is not supported.
 */
using Lib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace fennerix.DragAndDrop
{
    /// <summary>
    /// Told about a Stream's download: its end, and the end of the stream itself.
    /// </summary>
    interface StreamListener
    {
        /// <summary>
        /// Called with the download's error from the request's completion callback.
        /// </summary>
        void Completed(Stream sender, StorageError error);
        /// <summary>
        /// Called from Stream.Cleanup after the request has been cleaned up.
        /// </summary>
        void Cleanup(Stream sender);
    }

    /// <summary>
    /// The IStream StorageItemsDataObject hands the shell for one item's CFSTR_FILECONTENTS. It
    /// downloads the item as it is created; Read blocks until the download has written the bytes
    /// asked for, or has ended.
    /// </summary>
    class Stream : IStream, StorageWriteStream
    {
        private const int STREAM_SEEK_SET = 0;
        private const int STREAM_SEEK_CUR = 1;
        private const int STATFLAG_NONAME = 1;

        /// <summary>
        /// Guards the chunk queue, chunk offset, position and end flags, and is the monitor Read
        /// waits on.
        /// </summary>
        private readonly object m_mutex = new object();
        private readonly StorageItem m_storageItem;
        private readonly StreamListener m_listener;
        private readonly StorageRequest m_request;
        /// <summary>
        /// Chunks in download order; only the head chunk can be partly read.
        /// </summary>
        private readonly Queue<byte[]> m_chunks = new Queue<byte[]>();
        /// <summary>
        /// Bytes of the head chunk already copied out; reset to 0 when the head is dequeued.
        /// </summary>
        private int m_chunkOffset;
        private long m_position;
        /// <summary>
        /// Only End sets these, and nothing clears them.
        /// </summary>
        private bool m_ended;
        private bool m_failed;

        public Stream(StorageItem storageItem, StreamListener listener)
        {
            m_storageItem = storageItem;
            m_listener = listener;
            // Created here but executed later, on the main queue.
            m_request = storageItem.Download(null, this, storageItem.DisplayName, false);
            // The start is posted, so the constructor returns before the download runs.
            DispatchQueue.Main.Async(() =>
            {
                m_request.Execute((StorageError error) =>
                {
                    m_listener.Completed(this, error);
                });
            });
        }

        public String DisplayName
        {
            get { return m_request.DisplayName; }
        }

        public void Cancel()
        {
            m_request.Cancel();
            // Also ends the stream as failed, so a Read blocked on data wakes and fails.
            End(true);
        }

        public void Cleanup()
        {
            m_request.Cleanup();
            m_listener.Cleanup(this);
        }

        private void End(bool failed)
        {
            lock (m_mutex)
            {
                m_ended = true;
                // OR-ed so that a later normal close cannot clear an earlier failure.
                m_failed |= failed;
                // Wakes every Read waiting in Monitor.Wait.
                Monitor.PulseAll(m_mutex);
            }
        }

        #region StorageWriteStream (the download writes here)

        StorageError StorageWriteStream.LastError
        {
            get { return null; }
        }

        void StorageWriteStream.Write(Data data)
        {
            lock (m_mutex)
            {
                // The array is queued as data.Bytes returns it, without a copy here.
                m_chunks.Enqueue(data.Bytes);
                Monitor.PulseAll(m_mutex);
            }
        }

        void StorageWriteStream.Close()
        {
            // A normal end: Read returns what is still queued and then short counts.
            End(false);
        }

        void StorageWriteStream.Cancel()
        {
            End(true);
        }

        void StorageWriteStream.Cleanup()
        {
        }

        #endregion

        #region IStream

        /// <summary>
        /// Returns fewer bytes than asked only at the end of the item; fails once the download
        /// failed or was canceled.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = 0;
            lock (m_mutex)
            {
                // Loops until cb bytes are copied, the stream has ended with nothing queued, or a
                // failure throws.
                while (read < cb)
                {
                    // Checked before queued data, so after a failure bytes still queued are not
                    // returned.
                    if (m_failed)
                    {
                        Win32.Throw(Win32.E_FAIL);
                    }
                    if (m_chunks.Count == 0)
                    {
                        if (m_ended)
                        {
                            break;
                        }
                        // Releases the lock while waiting; Write and End pulse it to wake this
                        // loop.
                        Monitor.Wait(m_mutex);
                        continue;
                    }
                    var chunk = m_chunks.Peek();
                    // With cb 10, read 4 and a 100-byte chunk at offset 95, this copies min(6, 5)
                    // = 5 bytes and the chunk is dequeued.
                    var count = Math.Min(cb - read, chunk.Length - m_chunkOffset);
                    Array.Copy(chunk, m_chunkOffset, pv, read, count);
                    read += count;
                    m_chunkOffset += count;
                    if (m_chunkOffset == chunk.Length)
                    {
                        m_chunks.Dequeue();
                        m_chunkOffset = 0;
                    }
                }
                // Counts only bytes handed out, which is the one position Seek accepts.
                m_position += read;
            }
            // IStream lets the caller pass no count pointer.
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, read);
            }
        }

        /// <summary>
        /// The stream only goes forward: a seek may only name the current position.
        /// </summary>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long position;
            lock (m_mutex)
            {
                position = m_position;
            }
            // Any origin other than set or current, such as the end, maps to -1 and so fails
            // below.
            var newPosition = dwOrigin == STREAM_SEEK_SET ? dlibMove : dwOrigin == STREAM_SEEK_CUR ? position + dlibMove : -1;
            // At position 1000, a seek to 1000 from the start or by 0 from the current position
            // passes; any other seek fails with E_NOTIMPL.
            if (newPosition != position)
            {
                Win32.Throw(Win32.E_NOTIMPL);
            }
            if (plibNewPosition != IntPtr.Zero)
            {
                Marshal.WriteInt64(plibNewPosition, position);
            }
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // cbSize is 0 when the item's size is unknown.
            pstatstg = new STATSTG
            {
                pwcsName = (grfStatFlag & STATFLAG_NONAME) == 0 ? m_storageItem.DisplayName : null,
                type = 2, // STGTY_STREAM
                cbSize = m_storageItem.Size ?? 0
            };
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            Win32.Throw(Win32.E_NOTIMPL);
        }

        public void SetSize(long libNewSize)
        {
            Win32.Throw(Win32.E_NOTIMPL);
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            Win32.Throw(Win32.E_NOTIMPL);
        }

        /// <summary>
        /// Succeeds without doing anything, unlike the other write-side methods.
        /// </summary>
        public void Commit(int grfCommitFlags)
        {
        }

        public void Revert()
        {
            Win32.Throw(Win32.E_NOTIMPL);
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            Win32.Throw(Win32.E_NOTIMPL);
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            Win32.Throw(Win32.E_NOTIMPL);
        }

        public void Clone(out IStream ppstm)
        {
            ppstm = null;
            Win32.Throw(Win32.E_NOTIMPL);
        }

        #endregion
    }
}
