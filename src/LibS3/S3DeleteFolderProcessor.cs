using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LibS3 {
  public class S3DeleteFolderProcessor : S3Request {
    S3Request m_s3Request;

    public S3DeleteFolderProcessor(S3Info s3Info) : base(s3Info) {}

    /// <summary>
    /// Cancels the listing or delete step now running.
    /// </summary>
    public override void Cancel() {
      m_s3Request?.Cancel();
    }

    /// <summary>
    /// Object keys have no leading slash, so "/a/b/" is listed and deleted as "a/b/".
    /// </summary>
    public async Task Request(string bucketName, string regionName, string remotePath) {
      if (remotePath.First() == '/') {
        remotePath = remotePath.Substring(1);
      }

      // A listing gives at most 1000 keys, so pages are read on from the last key while the
      // server reports more.
      var subfiles = new List<S3RawListBucketRequest.S3RawFile>();
      string marker = null;
      S3RawListBucketRequest getFilesRequest;
      do {
        getFilesRequest = new S3RawListBucketRequest(S3Info);
        m_s3Request = getFilesRequest;
        var page = await getFilesRequest.Request(bucketName, regionName, remotePath, marker, false);
        subfiles.AddRange(page);
        marker = page.LastOrDefault().Key;
      } while (getFilesRequest.IsTruncated);
      // The folder marker object may not show up in the listing. It is added in front so the
      // marker is deleted too; deleting a missing key is sent along in the first batch.
      if (subfiles.Any(rawFile => rawFile.Key == remotePath) == false) {
        subfiles.Insert(0, new S3RawListBucketRequest.S3RawFile(remotePath, null, null));
      }

      // One multiple-delete request takes at most 1000 keys.
      var keys = subfiles.Select(rawFile => rawFile.Key).ToArray();
      for (int i = 0; i < keys.Length; i += 1000) {
        var deleteMultipleRequest = new S3DeleteMultipleRequest(S3Info);
        m_s3Request = deleteMultipleRequest;
        await deleteMultipleRequest.Request(bucketName, regionName, keys.Skip(i).Take(1000).ToArray());
      }
    }
  }
}
