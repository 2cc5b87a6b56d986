using System;

namespace LibS3 {
  /// <summary>
  /// アップロード結果。Modified is the server's Date of the last upload reply.
  /// </summary>
  public struct S3UploadFileResponse {
    public long Size;
    public DateTimeOffset Modified;

    public S3UploadFileResponse(long size, DateTimeOffset modified) {
      Size = size;
      Modified = modified;
    }
  }
}
