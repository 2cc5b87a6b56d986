using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LibS3 {
  public class S3DeleteFolderProcessor : S3Request {
    S3Request m_s3Request;

    public S3DeleteFolderProcessor(S3Info s3Info) : base(s3Info) {}

    /// <summary>
    /// Object keys have no leading slash, so "/a/b/" is listed and deleted as "a/b/".
    /// </summary>
    public async Task Request(string bucketName, string regionName, string remotePath) {
      if (remotePath.First() == '/') {
        remotePath = remotePath.Substring(1);
      }

      var getFilesRequest = new S3RawListBucketRequest(S3Info);
      m_s3Request = getFilesRequest;
      var subfiles = new List<S3RawListBucketRequest.S3RawFile>(await getFilesRequest.Request(bucketName, regionName, remotePath, null, false));
      // The folder marker object may not show up in the listing. It is added in front so the
      // marker is deleted too; deleting a missing key is sent along in the same batch.
      if (subfiles.Any(rawFile => rawFile.Key == remotePath) == false) {
        subfiles.Insert(0, new S3RawListBucketRequest.S3RawFile(remotePath, null, null));
      }

      var keys = subfiles.Select(rawFile => rawFile.Key);
      var deleteMultipleRequest = new S3DeleteMultipleRequest(S3Info);
      m_s3Request = deleteMultipleRequest;
      await deleteMultipleRequest.Request(bucketName, regionName, keys.ToArray());
    }
  }
}
