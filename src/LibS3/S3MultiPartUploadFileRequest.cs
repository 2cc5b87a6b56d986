/*
 * Uploads a stream to S3 in parts. RequestMain posts "?uploads" to get an upload id and stores it
 * with the stream in a PartContext. UploadPart then sends the stream in sequential PUT parts and
 * collects each part's ETag, and RequestComplete posts the ETag list so the server joins the
 * parts. The PartContext is shared with Progress, which may be called from another thread, so its
 * counters change under m_mutex. If anything fails after the upload id is known, requestAbort asks
 * the server to drop the stored parts before the error leaves RequestMain.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lib;

namespace LibS3 {
  public class S3MultiPartUploadFileRequest : S3PartUploadFileRequest {
    public S3MultiPartUploadFileRequest(S3Info s3Info)
    : base(s3Info) {
    }

    /// <summary>
    /// Splits the progress into 1% for getting the upload id, 98% for the parts and 1% for the
    /// completing request. Example: a 25 MB stream of 10 MB parts, with 10 MB sent and the current
    /// part at 50%, gives 1 + 98 * (10 + 5) / 25 = 59.8%. Before the upload id arrives the result
    /// is 0%.
    /// </summary>
    public override S3Progress? Progress() {
      lock (m_mutex) {
        double percentInitiate = 0, percentUpload = 0, percentClose = 0;

        if (m_partContext != null) {
          var context = m_partContext;
          // Once every byte is sent, which for an empty stream is true at once, the parts count as
          // done and only the completing request's share is left.
          if (context.SendedSize < context.UploadStream.Size) {
            // upload中
            percentInitiate = 1;
            long totalSize = m_partContext.UploadStream.Size;
            double partPercent = (context.PartRest?.Progress().Percent ?? 0) ;
            long partSize = (long)(m_partContext.PartSize * partPercent / 100);
            percentUpload = 98.0 * (context.SendedSize + partSize) / totalSize;
          } else {
            percentInitiate = 1;
            percentUpload = 98;
            percentClose = (context.CompleteRest?.Progress().Percent ?? 0) * 0.01;
          }
        }

        return new S3Progress(percentInitiate + percentUpload + percentClose);
      }
    }

    protected override async Task<S3UploadFileResponse> RequestMain(string bucketName, string regionName, S3UploadStream uploadStream, string remotePath) {
      // まずはupload id取得のリクエスト
      string basePath = BuildPath(bucketName, remotePath, null);
      // The "?uploads" query on the object path starts the multipart upload and returns its id.
      string path = basePath + "?uploads";

      var headers = new StringMap();

      S3Logger.Debug("MPUpload:request uploadId:" + path);
      S3RestResponse res = await RequestRest("POST", regionName, path, null, headers, true);
      S3XmlDocument doc = ToXml(res.Body);
      try {
        string uploadId = doc.SelectSingleNode("/InitiateMultipartUploadResult/UploadId", true).InnerText;
        S3Logger.Debug("MPUpload:request uploadId:->" + uploadId);
      
        lock (m_mutex) {
          // Set under the lock that Progress takes.
          m_partContext = new PartContext(bucketName, regionName, uploadStream, remotePath, basePath, uploadId);
        }
        // The part loop runs on a pool thread; its failures still reach the catch below.
        await Task.Run(async () => {
          await UploadPart();
        });

        // Response is set once the parts are sent; an empty stream goes as one empty part.
        return m_partContext.Response.Value;
      }
      catch (Exception e) {
        S3Logger.Debug("MPUpload:request uploadId failed(invalid xml)");
        // Once an upload id is held, the parts already stored are dropped by an abort, off the
        // caller's thread as its retries wait.
        if (m_partContext != null) {
          await Task.Run(() => requestAbort(new S3Error(e)));
        }
        throw;
      }
    }

    async Task UploadPart() {
      var context = m_partContext;
      S3RestResponse? res = null;
      // Part == 0 makes the loop run once even for an empty stream, so res is set when the loop
      // ends.
      while (context.SendedSize < context.UploadStream.Size || context.Part == 0) {
        // Every part is the minimum part size; only the last may be shorter. Example: 25 MB goes
        // as 10, 10 and 5 MB in parts 1 to 3, and an empty stream as one empty part 1.
        long partSize = MIN_SINGLE_PART_SIZE;
        long size = Math.Min(partSize, context.UploadStream.Size - context.SendedSize);
        int part = context.Part + 1;

        string path = context.BasePath + "?partNumber=" + part + "&uploadId=" + context.UploadId;
        Data data = context.UploadStream.Read((int)size);

        var headers = new StringMap {
          { "Content-Length", string.Format("{0}", data.Length) }
        };

        S3Logger.Debug(string.Format("MPUpload:request part:{0} {1}/{2}", part, context.SendedSize + size, context.UploadStream.Size));

        // Progress reads PartSize as the running part's length; it goes back to 0 once the part is
        // counted.
        context.PartSize = size;
        res = await RequestRest("PUT", context.RegionName, path, data, headers, false);
        if (res.Value.ETag == null) {
          throw S3Error.InvalidXml;
        }

        lock (m_mutex) {
          context.PartSize = 0;
          context.SendedSize += size;
          context.Part += 1;
          context.ETags.Add(res.Value.ETag);
        }
      }

      if (res != null) {
        // The upload time comes from the last part's Date header; a missing or unreadable one
        // fails the upload as InvalidXml.
        var date = S3Util.ToDate(res.Value.Headers["Date"] ?? "");
        if (date == null) {
          throw S3Error.InvalidXml;
        }
        context.Response = new S3UploadFileResponse(context.UploadStream.Size, date.Value);

        await RequestComplete(context);
      }

      return;
    }
    
    async Task RequestComplete(PartContext context) {
      var xml = new StringList {
        "<CompleteMultipartUpload>"
      };
      // Part numbers are list positions plus one. They match the partNumber each ETag was sent
      // with, because parts go one at a time in order.
      for (int i = 0; i < context.ETags.Count; i ++) {
        xml.Add(string.Format("<Part><PartNumber>{0}</PartNumber><ETag>{1}</ETag></Part>", i + 1, context.ETags[i]));
      }
      xml.Add("</CompleteMultipartUpload>");
      string regionName = context.RegionName;
      string path = context.BasePath + "?uploadId=" + context.UploadId;
      Data requestBody = new Data(string.Join("", xml));
      var headers = new StringMap {
        { "Content-Type", "application/xml" }
      };


      S3Logger.Debug("MPUpload:request complete");
      S3RestResponse res = await RequestRest("POST", regionName, path, requestBody, headers, false);
      // A 200 reply may still carry an Error body when the server failed to join the parts.
      S3XmlDocument doc = ToXml(res.Body);
      if (doc.SelectSingleNode("/Error", false) != null) {
        throw new S3Error(doc);
      }
    }

    /// <summary>
    /// One upload's state, made once the upload id is known and shared by the part loop, the
    /// completion, the abort and Progress.
    /// </summary>
    class PartContext {
      public PartContext(string bucketName, string regionName, S3UploadStream uploadStream, string remotePath, string basePath, string uploadId) {
        BucketName = bucketName;
        RegionName = regionName;
        RemotePath = remotePath;
        UploadStream = uploadStream;
        BasePath = basePath;
        UploadId = uploadId;
        ETags = new StringList();
      }

      public readonly string BucketName;
      public readonly string RegionName;
      public readonly S3UploadStream UploadStream;
      public readonly string RemotePath;

      public readonly string BasePath;
      public readonly string UploadId;

      public long SendedSize;
      public int Part;
      public long PartSize;
      public StringList ETags;

      public S3UploadFileResponse? Response;

      public S3Rest PartRest;
      public S3Rest CompleteRest;
      public S3AbortMultipartUploadRequest AbortRequest;
      public int AbortRepeat;
    }

    /// <summary>
    /// Tries the abort up to four times while AbortRepeat runs from 0 to 3, waiting 3 seconds after
    /// each failure. After a successful abort it throws an S3Error wrapping the original exception;
    /// if all attempts fail it returns and RequestMain rethrows the original exception.
    /// </summary>
    async Task requestAbort(S3Error error) {
      while (m_partContext.AbortRepeat <= 3) { 
        S3Logger.Debug(string.Format("MPUpload:request abort({0})", m_partContext.AbortRepeat + 1));
        try {
          S3AbortMultipartUploadRequest req = new S3AbortMultipartUploadRequest(S3Info);

          m_partContext.AbortRequest = req;
          m_partContext.AbortRepeat++;
          await req.Request(m_partContext.BucketName, m_partContext.RegionName, m_partContext.RemotePath, m_partContext.UploadId);
          m_partContext.AbortRequest = null;
        }
        catch(Exception) {
          // 正しかった場合はその場で例外で抜ける
          System.Threading.Thread.Sleep(3000);
          continue;
        }

        throw error;
      }
    }

    PartContext m_partContext;
    readonly object m_mutex = new object();
  }
}
