namespace LibS3 {
  /// <summary>
  /// AWS signature version used to sign each request.
  /// </summary>
  public enum SignVersion {
    V2,
    V4
  }
}
