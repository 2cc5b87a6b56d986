using System;

namespace fennerix.BriveliaNotifyNS {
  /// <summary>
  /// What a put notice tells about the stored file; ThumbnailPath starts with "/".
  /// </summary>
  struct Meta {
    public readonly string ETag;
    public readonly DateTimeOffset Date;
    public readonly long? Length;
    public readonly string ThumbnailPath;

    public Meta(string eTag, DateTimeOffset date, long? length, string thumbnailPath) {
      ETag = eTag;
      Date = date;
      Length = length;
      ThumbnailPath = thumbnailPath;
    }
  }
}
