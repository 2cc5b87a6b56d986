/*
 * Runs one pass through LibS3 against a local S3 server: it creates a bucket, uploads a file,
 * lists, downloads it, adds a public-read grant to its ACL, then deletes the file and the bucket.
 * Each LibS3 call reports through a completion callback, so every step goes through Wait, which
 * blocks until that callback fires and rethrows its error. An S3Error at any step ends the run
 * with exit code 1; Main catches no other exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LibS3;
using LibS3.ACL;

namespace LibS3Example {
  /// <summary>
  /// Example of LibS3 against an S3 server at http://127.0.0.1:$FENNERIX_S3_PORT (default 80):
  /// creates a bucket, uploads a local file, lists, downloads it, makes it public-read, deletes.
  /// Run: stubs/run mono examples/LibS3Example/bin/Debug/net48/LibS3Example.exe
  /// </summary>
  static class Program {
    static int Main() {
      try {
        Run();
        return 0;
      }
      catch (S3Error e) {
        Console.WriteLine("failed: " + e);
        return 1;
      }
    }

    static void Run() {
      var port = Environment.GetEnvironmentVariable("FENNERIX_S3_PORT") ?? "80";
      var endPoint = "http://127.0.0.1:" + port;
      var s3 = new S3(true, "example-key", "example-secret", null, endPoint, "us-east-1", SignVersion.V4);
      Console.WriteLine("end point: " + endPoint);

      // The UTC time down to milliseconds gives runs started at different moments different bucket
      // names.
      var bucketName = "libs3-example-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
      var bucket = Wait<S3Bucket>(done => s3.CreateBucket(bucketName, null, (b, e) => done(b, e)));
      Console.WriteLine("create bucket: " + bucket.Name() + " in " + bucket.RegionName());

      var localPath = Path.GetTempFileName();
      File.WriteAllText(localPath, "Hello from LibS3Example.\n");
      var uploaded = Wait<S3UploadFileResponse?>(done => bucket.Upload(localPath, "/hello.txt", (r, res, e) => done(res, e)));
      Console.WriteLine("upload: hello.txt, " + uploaded.Value.Size + " bytes, at " + uploaded.Value.Modified);

      var files = Wait<S3File[]>(done => bucket.List("/", (r, f, e) => done(f, e)));
      // Directory entries get a trailing slash and files their size; the greeting written above is
      // 25 bytes in UTF-8.
      Console.WriteLine("list /: " + string.Join(", ", files.Select(f => f.Name + (f.IsDirectory ? "/" : " (" + f.Size + " bytes)"))));

      var downloadPath = Path.GetTempFileName();
      // Download reports no value, so Wait<object> completes with null and only its error matters.
      Wait<object>(done => bucket.Download("/hello.txt", downloadPath, (r, e) => done(null, e)));
      Console.WriteLine("download: " + File.ReadAllText(downloadPath).TrimEnd());

      var acl = Wait<S3ACL>(done => bucket.GetACL("/hello.txt", (a, e) => done(a, e)));
      // The grants read from the server are kept and the AllUsers read grant is added to them, so
      // the existing grants survive the SetACL below.
      var grants = acl.Grants.ToList();
      grants.Add(new Grant(new GranteeGroup(GranteeGroupType.AllUsers), Permission.Read));
      Wait<object>(done => bucket.SetACL("/hello.txt", new S3ACL(acl.Owner, grants.ToArray()), e => done(null, e)));
      acl = Wait<S3ACL>(done => bucket.GetACL("/hello.txt", (a, e) => done(a, e)));
      // The ACL is fetched again so the printed state is what the server stored, not what was
      // sent.
      var isPublic = acl.Grants.Any(g => g.Grantee.Type == GranteeType.Group && g.Grantee.AsGroup().Group == GranteeGroupType.AllUsers && g.Permission == Permission.Read);
      Console.WriteLine("set public-read, read back: " + (isPublic ? "public-read" : "private"));
      Console.WriteLine(acl);

      Wait<object>(done => bucket.Delete("/hello.txt", (r, e) => done(null, e)));
      Console.WriteLine("delete file: hello.txt");
      Wait<object>(done => s3.DeleteBucket(bucketName, bucket.RegionName(), e => done(null, e)));
      var buckets = Wait<S3Bucket[]>(done => s3.Buckets((b, e) => done(b, e)));
      Console.WriteLine("delete bucket: " + bucketName + (buckets.Any(b => b.Name() == bucketName) ? " still listed" : " gone"));

      File.Delete(localPath);
      File.Delete(downloadPath);
    }

    /// <summary>
    /// Starts a LibS3 call and waits for its completion callback; an error is thrown.
    /// </summary>
    static T Wait<T>(Action<Action<T, S3Error>> start) {
      // Whether the callback runs before start returns or later on another thread, Result blocks
      // until SetResult or SetException has run.
      var completion = new TaskCompletionSource<T>();
      start((result, error) => {
        if (error != null) {
          completion.SetException(error);
        }
        else {
          completion.SetResult(result);
        }
      });
      try {
        return completion.Task.Result;
      }
      catch (AggregateException e) {
        // Task.Result wraps the error in an AggregateException; throwing the inner S3Error lets
        // Main's catch see it.
        throw e.InnerException;
      }
    }
  }
}
