using System.IO;

using Lib;

namespace LibS3 {
  /// <summary>
  /// Reads the upload from a local file. The file is opened for each block and closed again, so
  /// no handle stays open after the upload, whether it ends or fails.
  /// </summary>
  public class S3FileUploadStream : S3UploadStream {
    public S3FileUploadStream(string path) {
      m_path = path;
      m_size = new FileInfo(path).Length;
    }

    public long Size { get { return m_size; } }

    /// <summary>
    /// May return fewer bytes than requested; a length of 0 means the end of the file.
    /// </summary>
    public Data Read(int size) {
      var b = new byte[size];
      int len;
      using (var fileStream = new FileStream(m_path, FileMode.Open, FileAccess.Read)) {
        fileStream.Position = m_position;
        len = fileStream.Read(b, 0, size);
      }
      m_position += len;
      return new Data(b, 0, len);
    }

    readonly string m_path;
    long m_size;
    long m_position;
  }
}
