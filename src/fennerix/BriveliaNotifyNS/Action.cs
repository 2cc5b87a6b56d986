namespace fennerix.BriveliaNotifyNS {
  /// <summary>
  /// The "act" of a notice; BriveliaNotifyActionExtentions gives each its word.
  /// </summary>
  enum Action {
    Put,
    Delete,
    Download,
    Message
  }
}
