using System.IO;

using Lib;

namespace LibS3 {
  public class S3FileUploadStream : S3UploadStream {
    public S3FileUploadStream(string path) {
      m_fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
      m_size = m_fileStream.Length;
    }

    public long Size { get { return m_size; } }

    /// <summary>
    /// May return fewer bytes than requested; a length of 0 means the end of the file.
    /// </summary>
    public Data Read(int size) {
      var b = new byte[size];
      int len = m_fileStream.Read(b, 0, size);
      return new Data(b, 0, len);
    }

    FileStream m_fileStream;
    long m_size;
  }
}
