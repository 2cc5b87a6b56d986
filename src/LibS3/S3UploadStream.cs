using Lib;

namespace LibS3 {
  /// <summary>
  /// アップロードデータの読み込み元。
  /// </summary>
  public interface S3UploadStream {
    long Size { get; }

    /// <summary>
    /// May return fewer bytes than requested; a length of 0 means the end of the data.
    /// </summary>
    Data Read(int size);
  }
}
