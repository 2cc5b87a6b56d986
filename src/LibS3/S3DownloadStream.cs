/*
 * The sink a download hands its body to, one Data at a time.
 */
using Lib;

namespace LibS3 {
  /// <summary>
  /// ダウンロードデータの書き込み先。本文は届いた順に渡されます。
  /// </summary>
  public interface S3DownloadStream {
    void Write(Data data);
  }
}
