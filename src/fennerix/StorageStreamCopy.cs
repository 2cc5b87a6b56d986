/*
 * Copies a read stream into a write stream in chunks, blocking the calling thread, while another
 * thread can read Progress or call Cancel; m_mutex guards both values. Afterwards the write stream
 * is closed, or canceled if Cancel was called, the read stream is closed, and a cancel ends with a
 * Canceled error.
 */
using System;
using Lib;
namespace fennerix
{
  /// <summary>
  /// StorageReadStream + StorageWriteStreamで一通りコピーを行う
  /// responsiveにするためにprogress
  /// </summary>
  class StorageStreamCopy
  {
    /// <summary>
    /// 10 MiB per chunk; a 25 MiB source is copied as chunks of 10, 10 and 5 MiB.
    /// </summary>
    const long MaxDataLength = 10 * 1024 * 1024;
    StorageReadStream m_readStream;
    StorageWriteStream m_writeStream;
    bool m_cancel;
    double m_progress;
    public StorageStreamCopy(StorageReadStream readStream, StorageWriteStream writeStream) {
      m_readStream = readStream;
      m_writeStream = writeStream;
    }
    public double Progress {
      get {
        lock (m_mutex) {
          return m_progress;
        }
      }
    }
    public void Execute() {
      var totalBytes = m_readStream.Size;
      var bytesLeft = totalBytes;
      m_writeStream.Write(new Data((byte[])null));
      while (bytesLeft > 0 && !m_cancel) {
        var readLength = (int)Math.Min(MaxDataLength, bytesLeft);
        var data = m_readStream.Read(readLength);
        // A short read means the source ended early: the copy fails rather than come out short.
        if (data.Length < readLength) {
          throw m_readStream.LastError ?? new StorageError(StorageErrorNS.Code.FileCreationError);
        }
        m_writeStream.Write(data);
        bytesLeft -= readLength;
        lock (m_mutex) {
          // For that 25 MiB source, progress goes 40, 80, 100 after each chunk. A zero-size source
          // never enters the loop, so progress stays 0 and no division happens.
          m_progress = 100.0 * (totalBytes - bytesLeft) / totalBytes;
        }
      }
      bool canceled;
      lock (m_mutex) {
        // The cancel flag is read once more after the loop, so a cancel that arrives after the
        // last chunk still cancels the write stream.
        canceled = m_cancel;
      }
      if (canceled) {
        m_writeStream.Cancel();
      } else {
        m_writeStream.Close();
      }
      m_readStream.Close();
      if (canceled) {
        throw new StorageError(StorageErrorNS.Code.Canceled);
      }
    }

    public void Cancel() {
      lock (m_mutex) {
        m_cancel = true;
      }
    }
    public void Cleanup() {
      m_readStream?.Cleanup();
      m_writeStream?.Cleanup();
    }
    readonly object m_mutex = new object();
  }
}
