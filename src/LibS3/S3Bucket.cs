/*
 * Binds one bucket name and region to shared connection settings and turns each operation into a
 * request object. Each operation creates the matching request, posts an async body through
 * Execute, and returns the request at once, before any network work starts, so the caller can keep
 * it, for example to cancel it. The posted body awaits the request and reports through the
 * completion callback. On success it passes the result with a null error; on failure it passes
 * null results and an S3Error built from the caught exception.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Net.Sockets;
using System.Collections.Generic;

namespace LibS3 {
  public class S3Bucket {
    readonly S3Info m_s3Info;
    readonly string m_bucketName;
    readonly string m_regionName;

    public S3Bucket(S3Info s3Info, string bucketName, string regionName) {
      m_s3Info = s3Info;
      m_bucketName = bucketName;
      m_regionName = regionName;
    }
    public override string ToString() { return "S3Bucket:" + m_bucketName; }

    public string Name() { return m_bucketName; }
    public string RegionName() { return m_regionName; }

    /// <summary>
    /// The callback gets either the listed files with a null error, or null files with the error.
    /// It runs later from the posted work, not on the caller's stack.
    /// </summary>
    public S3Request List(string remotePath, Action<S3Request, S3File[], S3Error> completion) {
      var request = new S3ListBucketRequest(m_s3Info);
      Execute(async () => {
        try {
          var files = await request.Request(m_bucketName, m_regionName, remotePath);
          completion(request, files, null);
        }
        catch (Exception e) {
          completion(request, null, new S3Error(e));
        }
      });
      return request;
    }
    public S3Request Download(string remotePath, S3DownloadStream downloadStream, Action<S3Request, S3Error> completion) {
      var request = new S3DownloadFileRequest(m_s3Info);
      Execute(async () => {
        try {
          await request.Request(m_bucketName, m_regionName, remotePath, downloadStream);
          completion(request, null);
        }
        catch (Exception e) {
          completion(request, new S3Error(e));
        }
      });
      return request;
    }
    /// <summary>
    /// The file stream constructor creates or empties the local file at localPath now, when this
    /// call is made, before the download is even posted.
    /// </summary>
    public S3Request Download(string remotePath, string localPath, Action<S3Request, S3Error> completion) {
      var downloadStream = new S3FileDownloadStream(localPath);
      return Download(remotePath, downloadStream, completion);
    }
    public S3Request Upload(S3UploadStream uploadStream, string remotePath, Action<S3Request, S3UploadFileResponse?, S3Error> completion) {
      var request = new S3UploadFileRequest(m_s3Info);
      Execute(async () => {
        try {
          var response = await request.Request(m_bucketName, m_regionName, uploadStream, remotePath);
          completion(request, response, null);
        }
        catch (Exception e) {
          completion(request, null, new S3Error(e));
        }
      });
      return request;
    }
    /// <summary>
    /// The upload stream reads the local file's length in its constructor, so a missing file throws
    /// here, synchronously, instead of reaching the completion callback.
    /// </summary>
    public S3Request Upload(string localPath, string remotePath, Action<S3Request, S3UploadFileResponse?, S3Error> completion) {
      var uploadStream = new S3FileUploadStream(localPath);
      return Upload(uploadStream, remotePath, completion);
    }
    public S3Request Delete(string remotePath, Action<S3Request, S3Error> completion) {
      // A trailing '/' selects folder deletion, which lists every key under the prefix and removes
      // them in batches; any other path sends one DELETE. An empty path throws from Last() before
      // any request is made.
      if (remotePath.Last() == '/') {
        var request = new S3DeleteFolderProcessor(m_s3Info);
        Execute(async () => {
          try {
            await request.Request(m_bucketName, m_regionName, remotePath);
            completion(request, null);
          }
          catch (Exception e) {
            completion(request, new S3Error(e));
          }
        });
        return request;
      } else {
        var request = new S3DeleteRequest(m_s3Info);
        Execute(async () => {
          try {
            await request.Request(m_bucketName, m_regionName, remotePath);
            completion(request, null);
          }
          catch (Exception e) {
            completion(request, new S3Error(e));
          }
        });
        return request;
      }
    }
    public S3Request CreateDirectory(string remotePath, Action<S3Request, S3Error> completion) {
      var request = new S3CreateDirectoryRequest(m_s3Info);
      Execute(async () => {
        try {
          await request.Request(m_bucketName, m_regionName, remotePath);
          completion(request, null);
        }
        catch (Exception e) {
          completion(request, new S3Error(e));
        }
      });
      return request;
    }
    /// <summary>
    /// Unlike the other operations, this callback receives only the ACL and the error, not the
    /// request.
    /// </summary>
    public S3Request GetACL(string remotePath, Action<S3ACL, S3Error> completion) {
      var request = new S3GetObjectACLRequest(m_s3Info);
      Execute(async () => {
        try {
          var acl = await request.Request(m_bucketName, m_regionName, remotePath);
          completion(acl, null);
        }
        catch (Exception e) {
          completion(null, new S3Error(e));
        }
      });
      return request;
    }
    public S3Request SetACL(string remotePath, S3ACL acl, Action<S3Error> completion) {
      var request = new S3PutObjectACLRequest(m_s3Info);
      Execute(async () => {
        try {
          await request.Request(m_bucketName, m_regionName, remotePath, acl);
          completion(null);
        } catch (Exception e) {
          completion(new S3Error(e));
        }
      });

      return request;
    }

    /// <summary>
    /// AsyncOperationManager captures the current SynchronizationContext, and Post queues the
    /// action on it, so completions run on that context, such as a UI thread, when one is
    /// installed.
    /// </summary>
    void Execute(Action action) {
      AsyncOperationManager.CreateOperation(null).Post((state) => action(), null);
    }
  }
}
