/*
 * Creates a folder by sending an empty PUT for the key with '/' appended, so "docs/a" becomes the
 * object "docs/a/".
 */
using System;
using System.Threading.Tasks;

using Lib;

namespace LibS3 {
  public class S3CreateDirectoryRequest : S3Request {
    public S3CreateDirectoryRequest(S3Info s3Info) : base(s3Info) { }

    public async Task Request(string bucketName, string regionName, string remotePath) {
      var path = BuildPath(bucketName, remotePath + "/", null);

      await RequestRest("PUT", regionName, path, null, null, false, null);
    }
  }
}
