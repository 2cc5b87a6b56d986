/*
 * Deletes a single object by sending DELETE, with no body, to the path built from the bucket and
 * key.
 */
using System;
using System.Threading.Tasks;

namespace LibS3 {
  public class S3DeleteRequest : S3Request {
    public S3DeleteRequest(S3Info s3Info) : base(s3Info) { }

    public async Task Request(string bucketName, string regionName, string remotePath) {
      var path = BuildPath(bucketName, remotePath, null);

      await RequestRest("DELETE", regionName, path, null, null, false, null);
    }
  }
}
