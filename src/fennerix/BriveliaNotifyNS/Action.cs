namespace fennerix.BriveliaNotifyNS {
  /// <summary>
  /// The "act" of a notice; BriveliaNotifyActionExtensions gives each its word.
  /// </summary>
  enum Action {
    Put,
    Delete,
    Download,
    Message
  }
}
