using System;
using System.IO;
using System.Threading.Tasks;
using LibS3;

namespace fennerix.Tests.LibS3Tests
{
	/// <summary>
	/// The S3 stand-in started by stubs/run, at http://127.0.0.1:$FENNERIX_S3_PORT, and a way to wait
	/// for LibS3's completion callbacks. Every test uses its own bucket, as the stand-in's state is
	/// shared.
	/// </summary>
	static class S3Stand
	{
		public static string Port { get { return Environment.GetEnvironmentVariable("FENNERIX_S3_PORT") ?? "80"; } }
		public static string EndPoint { get { return "http://127.0.0.1:" + Port; } }

		/// <summary>
		/// An S3-compatible account as fennerix opens one: full URL end point, us-east-1.
		/// </summary>
		public static S3 Compatible(SignVersion signVersion = SignVersion.V4)
		{
			return new S3(true, "test-key", "test-secret", null, EndPoint, "us-east-1", signVersion);
		}

		public static string UniqueName(string prefix)
		{
			return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 16);
		}

		/// <summary>
		/// Starts a call and waits for its callback; an error in the callback is thrown.
		/// </summary>
		public static async Task<T> Call<T>(Action<Action<T, S3Error>> start)
		{
			var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			start((result, error) => {
				if (error != null) {
					completion.TrySetException(error);
				} else {
					completion.TrySetResult(result);
				}
			});
			if (await Task.WhenAny(completion.Task, Task.Delay(TimeSpan.FromSeconds(120))) != completion.Task) {
				throw new TimeoutException();
			}
			return await completion.Task;
		}

		public static Task<S3Bucket> NewBucket(S3 s3, string prefix)
		{
			return Call<S3Bucket>(done => s3.CreateBucket(UniqueName(prefix), null, (b, e) => done(b, e)));
		}

		public static Task<S3File[]> List(S3Bucket bucket, string remotePath)
		{
			return Call<S3File[]>(done => bucket.List(remotePath, (r, files, e) => done(files, e)));
		}

		public static async Task<S3UploadFileResponse> Upload(S3Bucket bucket, byte[] content, string remotePath)
		{
			var localPath = System.IO.Path.GetTempFileName();
			File.WriteAllBytes(localPath, content);
			try {
				var response = await Call<S3UploadFileResponse?>(done => bucket.Upload(localPath, remotePath, (r, res, e) => done(res, e)));
				return response.Value;
			} finally {
				File.Delete(localPath);
			}
		}

		public static async Task<byte[]> Download(S3Bucket bucket, string remotePath)
		{
			var localPath = System.IO.Path.GetTempFileName();
			try {
				await Call<object>(done => bucket.Download(remotePath, localPath, (r, e) => done(null, e)));
				return File.ReadAllBytes(localPath);
			} finally {
				File.Delete(localPath);
			}
		}
	}
}
