using Lib;

namespace LibS3 {
  /// <summary>
  /// レスポンス情報。
  /// </summary>
  public struct S3RestResponse {
    public int? HttpStatus;
    public string ContentType;
    public string ETag;
    public StringMap Headers;
    /// <summary>
    /// null when the body went to a caller's download stream.
    /// </summary>
    public Data Body;
  }
}
