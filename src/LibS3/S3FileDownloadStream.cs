using System.IO;

using Lib;

namespace LibS3 {
  /// <summary>
  /// Writes the download to a local file. The file is opened for each block and closed again, so
  /// no handle stays open after the download, whether it ends or fails.
  /// </summary>
  public class S3FileDownloadStream : S3DownloadStream {
    readonly string m_path;
    public S3FileDownloadStream(string path) {
      m_path = path;
      // FileMode.Create truncates an existing file at localPath, and it does so when the download
      // is set up, before any data arrives.
      new FileStream(path, FileMode.Create, FileAccess.Write).Close();
    }

    public void Write(Data data) {
      byte[] bytes = data.Bytes;
      using (var fileStream = new FileStream(m_path, FileMode.Append, FileAccess.Write)) {
        fileStream.Write(bytes, 0, bytes.Length);
      }
    }
  }
}
