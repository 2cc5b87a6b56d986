using System;
using System.Threading.Tasks;
using Lib;

namespace LibS3 {
  /// <summary>
  /// Uploads a stream with one PUT when it is smaller than the part size, an empty stream
  /// included; larger streams go through S3MultiPartUploadFileRequest, to which Cancel, Progress
  /// and Cleanup are then handed on.
  /// </summary>
  public class S3UploadFileRequest : S3Request {
    public S3UploadFileRequest(S3Info s3Info) : base(s3Info) { }

    public async Task<S3UploadFileResponse> Request(string bucketName, string regionName, S3UploadStream uploadStream, string remotePath) {
      if (S3PartUploadFileRequest.MIN_SINGLE_PART_SIZE <= uploadStream.Size) {
        m_multiPartRequest = new S3MultiPartUploadFileRequest(S3Info);
        return await m_multiPartRequest.Request(bucketName, regionName, uploadStream, remotePath);
      }

      // Read off the caller's thread, as the multipart upload does: the stream may be filled from it.
      var body = new Data();
      await Task.Run(() => {
        while (body.Length < uploadStream.Size) {
          var data = uploadStream.Read((int)uploadStream.Size - body.Length);
          if (data.Length == 0) {
            throw S3Error.InvalidResponse;
          }
          body.Append(data);
        }
      });
      var path = BuildPath(bucketName, remotePath, null);
      var res = await RequestRest("PUT", regionName, path, body, null, false);
      var date = S3Util.ToDate(res.Headers["Date"] ?? "");
      if (date == null) {
        throw S3Error.InvalidXml;
      }
      return new S3UploadFileResponse(body.Length, date.Value);
    }

    public override void Cancel() {
      base.Cancel();
      m_multiPartRequest?.Cancel();
    }

    public override void Cleanup() {
      base.Cleanup();
      m_multiPartRequest?.Cleanup();
    }

    public override S3Progress? Progress() {
      return m_multiPartRequest != null ? m_multiPartRequest.Progress() : base.Progress();
    }

    S3MultiPartUploadFileRequest m_multiPartRequest;
  }
}
