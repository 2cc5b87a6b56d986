using System.Linq;
using Lib;

namespace LibS3 {
  /// <summary>
  /// メモリをダウンロード先としたダウンロードストリーム。
  /// </summary>
  public class S3MemoryDownloadStream : S3DownloadStream {
    /// <summary>
    /// ダウンロードデータを取得します。
    /// </summary>
    public Data Data { get { return m_data; } }

    /// <summary>
    /// ダウンロードデータを書き込みます。
    /// </summary>
    /// <param name="data">書き込むデータ。</param>
    public void Write(Data data) {
      // Chunks are appended in arrival order, so Data holds the whole body once the read loop
      // ends.
      m_data.Append(data);
    }

    Data m_data = new Data();
  }
}
