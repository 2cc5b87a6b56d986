using Lib;


namespace LibS3 {
  /// <summary>
  /// 進捗情報
  /// </summary>
  public struct S3Progress {
    /// <summary>
    /// 進捗率(0.0～100.0)
    /// </summary>
    public double Percent;

    /// <summary>
    /// Values run from 0.0 to 100.0, not 0 to 1.
    /// </summary>
    public S3Progress(double percent = 0) {
      Percent = percent;
    }
  }

}
