/*
 * Null drops its message; Debug sends it to the trace listeners prefixed with "[debug]".
 */
namespace LibS3 {
  /// <summary>
  /// ライブラリ内のデバッグログ
  /// </summary>
  class S3Logger {
    public static void Null(string message) {
    }

    public static void Debug(string message) {
      System.Diagnostics.Trace.WriteLine("[debug]" + message);
    }
  }
}
