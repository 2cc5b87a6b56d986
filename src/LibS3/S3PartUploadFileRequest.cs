/*
 * Base for uploads that go through an upload id. Request only forwards its arguments to the
 * RequestMain a subclass supplies, and MIN_SINGLE_PART_SIZE, 10 MiB (10,485,760 bytes), is the
 * part length the multipart subclass splits data by.
 */
using System.Threading.Tasks;
using Lib;
using System;

namespace LibS3 {
  /// <summary>
  /// upload idを取得して分割アップロードを行うリクエスト。
  /// 最低パートサイズのデータならいっぱつで終わりますが、
  /// 大きい場合は複数回のリクエストを行います。
  /// </summary>
  public abstract class S3PartUploadFileRequest : S3Request {
    public readonly static long MIN_SINGLE_PART_SIZE = 1024 * 1024 * 10;

    public S3PartUploadFileRequest(S3Info s3Info)
    : base(s3Info) {
    }


    public async Task<S3UploadFileResponse> Request(string bucketName, string regionName, S3UploadStream uploadStream, string remotePath) {
      return await RequestMain(bucketName, regionName, uploadStream, remotePath);
    }


    protected abstract Task<S3UploadFileResponse> RequestMain(string bucketName, string regionName, S3UploadStream uploadStream, string remotePath);
  }
}
