/*
 * An exception that carries a storage error code and an optional native message. ToString and
 * Message look up the code's text through StringManager, except for Success, which has no text.
 */
using System;

namespace fennerix
{
  /// <summary>
  /// StorageRequestで処理できなかった例外や例外情報
  /// </summary>
  class StorageError : Exception
  {
    /// <summary>
    /// StorageRequestで処理できなかった例外エラーコード
    /// </summary>
    public StorageErrorNS.Code Code;
    /// <summary>
    /// Lets callers tell a cancellation apart from a real failure.
    /// </summary>
    public bool IsCanceled { get { return Code == StorageErrorNS.Code.Canceled; } }
    /// <summary>
    /// ネイティブのメッセージ（オリジナルから）
    /// </summary>
    public string NativeMessage = "";
    public StorageError(StorageErrorNS.Code code, string nativeMessage = "") {
      Code = code;
      NativeMessage = nativeMessage;
    }
    public override string ToString() {
      // Example: code Canceled with nativeMessage "x" gives "StorageError(" + the looked-up text +
      // ":x)"; Success gives "StorageError(no message:x)".
      var msg = Code == StorageErrorNS.Code.Success ? "no message" : StringManager.Instance.Get(Code);
      return "StorageError(" + msg + ":" + NativeMessage + ")";
    }
    public override string Message {
      get {
        // The two parts are always joined with "\r\n", so a Success error produces a message that
        // starts with an empty line.
        return (Code == StorageErrorNS.Code.Success ? "" : StringManager.Instance.Get(Code)) + "\r\n" + NativeMessage;
      }
    }
    private void Alert(fennerix.Form form, Action? completion = null) {
      // A Success code never shows an alert, and the completion is not called in that case.
      if (Code == StorageErrorNS.Code.Success) {
        return;
      }
      form.Alert(Message, completion);
    }
    /// <summary>
    /// キャンセルエラーを発生させる
    /// </summary>
    public static void ThrowCancelError() {
      throw new StorageError(StorageErrorNS.Code.Canceled);
    }
  }
}
