namespace fennerix.BriveliaNotifyNS {
  /// <summary>
  /// The English and Japanese text of one notice.
  /// </summary>
  struct Message {
    public readonly string En;
    public readonly string Ja;

    public Message(string en, string ja) {
      En = en;
      Ja = ja;
    }
  }
}
