/*
 * Fetches one object with GET and passes the download stream into the request, which receives the
 * body there; the task carries no value.
 */
using System;
using System.Threading.Tasks;

using Lib;

namespace LibS3 {
  public class S3DownloadFileRequest : S3Request {
    public S3DownloadFileRequest(S3Info s3Info) : base(s3Info) { }

    public async Task Request(string bucketName, string regionName, string remotePath, S3DownloadStream downloadStream) {
      var path = BuildPath(bucketName, remotePath, null);

      await RequestRest("GET", regionName, path, null, null, false, downloadStream);
    }
  }
}
