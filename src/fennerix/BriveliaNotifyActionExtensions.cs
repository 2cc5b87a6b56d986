using System;

namespace fennerix {
  /// <summary>
  /// Inverse of the act parsing in BriveliaNotify. Any value outside the four actions throws.
  /// </summary>
  static class BriveliaNotifyActionExtensions {
    public static string StringValue(this BriveliaNotifyNS.Action action) {
      switch(action) {
      case BriveliaNotifyNS.Action.Download: return "download";
      case BriveliaNotifyNS.Action.Put: return "put";
      case BriveliaNotifyNS.Action.Delete: return "delete";
      case BriveliaNotifyNS.Action.Message: return "message";
      default: throw new ArgumentException();
      }
    }
  }
}
