/*
 * Deletes a bucket in two steps: a folder-delete processor started at "/" removes every object,
 * then a DELETE goes to the bucket path itself. The processor sits in a field only while it runs,
 * so Cancel reaches it during the emptying step.
 */
using System;
using System.Threading.Tasks;

namespace LibS3 {
  public class S3DeleteBucketRequest : S3Request {
    S3DeleteFolderProcessor m_deleteFolderProcessor = null;

    public S3DeleteBucketRequest(S3Info s3Info) : base(s3Info) {
    }

    public override void Cancel() {
      base.Cancel();
      m_deleteFolderProcessor?.Cancel();
    }

    public async Task Request(string bucketName, string bucketRegionName) {
      m_deleteFolderProcessor = new S3DeleteFolderProcessor(S3Info);
      await m_deleteFolderProcessor.Request(bucketName, bucketRegionName, "/");
      m_deleteFolderProcessor = null;

      await DeleteBucket(bucketName, bucketRegionName);
    }

    async Task DeleteBucket(string bucketName, string bucketRegionName) {
      var path = BuildPath(bucketName, "", null);

      await RequestRest("DELETE", bucketRegionName, path, null, null, false, null);
    }
  }
}
