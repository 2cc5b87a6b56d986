using System.IO;

using Lib;

namespace LibS3 {
  public class S3FileDownloadStream : S3DownloadStream {
    FileStream m_fileStream;
    public S3FileDownloadStream(string path) {
      // FileMode.Create truncates an existing file at localPath, and it does so when the download
      // is set up, before any data arrives.
      m_fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
    }

    public void Write(Data data) {
      byte[] bytes = data.Bytes;
      m_fileStream.Write(bytes, 0, bytes.Length);
    }
  }
}
