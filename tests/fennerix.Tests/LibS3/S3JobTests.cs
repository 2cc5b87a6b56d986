using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LibS3;
using LibS3.ACL;
using Xunit;
using static fennerix.Tests.LibS3Tests.S3Stand;

namespace fennerix.Tests.LibS3Tests
{
	/// <summary>
	/// Each S3 job through LibS3's public API, as fennerix calls it, against the S3 stand-in.
	/// </summary>
	public class S3JobTests
	{
		[Fact]
		public async Task ListBucketsShowsNewBucket()
		{
			var s3 = Compatible();
			var bucket = await NewBucket(s3, "list-buckets");
			var buckets = await Call<S3Bucket[]>(done => s3.Buckets((b, e) => done(b, e)));
			Assert.Contains(bucket.Name(), buckets.Select(b => b.Name()));
		}

		/// <summary>
		/// An Amazon S3 account addresses s3-&lt;region&gt;.amazonaws.com (pointed at the stand-in by
		/// /etc/hosts): a bucket made outside us-east-1 is listed with its region.
		/// </summary>
		[Fact]
		public async Task AmazonRegionBucketIsCreatedAndListedWithItsRegion()
		{
			var s3 = new S3(false, "test-key", "test-secret", false, "http://s3-eu-west-1.amazonaws.com:" + Port, "eu-west-1", SignVersion.V4);
			var name = UniqueName("region");
			var bucket = await Call<S3Bucket>(done => s3.CreateBucket(name, "eu-west-1", (b, e) => done(b, e)));
			var buckets = await Call<S3Bucket[]>(done => s3.Buckets((b, e) => done(b, e)));
			Assert.Equal("eu-west-1", buckets.Single(b => b.Name() == name).RegionName());
			await Call<object>(done => s3.DeleteBucket(name, bucket.RegionName(), e => done(null, e)));
		}

		/// <summary>
		/// The server gives at most 1000 keys a reply: listing and deleting a folder must go on
		/// past them.
		/// </summary>
		[Fact]
		public async Task FolderWithMoreThan1000KeysListsAndDeletesWhole()
		{
			var s3 = Compatible();
			var bucket = await NewBucket(s3, "many");
			var names = Enumerable.Range(0, 1005).Select(i => string.Format("k{0:D4}", i)).ToArray();
			using (var http = new HttpClient()) {
				foreach (var chunk in names.Select((n, i) => new { n, i }).GroupBy(x => x.i / 50)) {
					await Task.WhenAll(chunk.Select(async x => {
						var response = await http.PutAsync(EndPoint + "/" + bucket.Name() + "/many/" + x.n, new ByteArrayContent(new byte[] { 1 }));
						response.EnsureSuccessStatusCode();
					}));
				}
			}
			await Upload(bucket, new byte[] { 2 }, "/other.txt");

			var files = await List(bucket, "/many/");
			Assert.Equal(names, files.Select(f => f.Name).ToArray());

			await Call<object>(done => bucket.Delete("/many/", (r, e) => done(null, e)));
			Assert.Equal(new[] { "other.txt" }, (await List(bucket, "/")).Select(f => f.Name).ToArray());
		}

		/// <summary>
		/// A key holding '&' or '?' reaches only its own object: the folder "Tom &amp; Jerry" lists
		/// and deletes alone, and "what?.txt" downloads as itself.
		/// </summary>
		[Fact]
		public async Task KeysWithQueryCharactersReachOnlyTheirOwnObjects()
		{
			var bucket = await NewBucket(Compatible(), "query-chars");
			await Upload(bucket, new byte[] { 1 }, "/Tom & Jerry/a.txt");
			await Upload(bucket, new byte[] { 2 }, "/Tom Sawyer.txt");
			await Upload(bucket, new byte[] { 3 }, "/what");
			await Upload(bucket, new byte[] { 4, 4 }, "/what?.txt");
			Assert.Equal(new[] { "a.txt" }, (await List(bucket, "/Tom & Jerry/")).Select(f => f.Name).ToArray());
			Assert.Equal(new byte[] { 4, 4 }, await Download(bucket, "/what?.txt"));

			await Call<object>(done => bucket.Delete("/Tom & Jerry/", (r, e) => done(null, e)));
			Assert.Equal(new[] { "Tom Sawyer.txt", "what", "what?.txt" }, (await List(bucket, "/")).Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray());
		}

		/// <summary>
		/// A download the server refuses writes nothing into the caller's stream, which a copy may
		/// upload, and reports the server's error code.
		/// </summary>
		[Fact]
		public async Task RefusedDownloadWritesNothingAndReportsTheServersCode()
		{
			var bucket = await NewBucket(Compatible(), "refused");
			var stream = new S3MemoryDownloadStream();
			var error = await Assert.ThrowsAsync<S3Error>(() => Call<object>(done => bucket.Download("/missing.txt", stream, (r, e) => done(null, e))));
			Assert.Equal(0, stream.Data.Length);
			Assert.Equal("NoSuchKey", error.Code);
		}

		/// <summary>
		/// The local file is uploaded and closed afterwards.
		/// </summary>
		[Fact]
		public async Task UploadSmallFile()
		{
			var bucket = await NewBucket(Compatible(), "small");
			var localPath = System.IO.Path.GetTempFileName();
			File.WriteAllBytes(localPath, new byte[] { 1, 2, 3 });
			var response = (await Call<S3UploadFileResponse?>(done => bucket.Upload(localPath, "/a.bin", (r, res, e) => done(res, e)))).Value;
			new FileStream(localPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
			File.Delete(localPath);
			Assert.Equal(3, response.Size);
			Assert.True(Math.Abs((DateTimeOffset.UtcNow - response.Modified).TotalMinutes) < 5);
			var file = (await List(bucket, "/")).Single();
			Assert.Equal(("a.bin", 3L, false), (file.Name, file.Size.Value, file.IsDirectory));
		}

		[Fact]
		public async Task UploadEmptyFile()
		{
			var bucket = await NewBucket(Compatible(), "empty");
			var response = await Upload(bucket, new byte[0], "/empty.txt");
			Assert.Equal(0, response.Size);
			Assert.Equal(0L, (await List(bucket, "/")).Single(f => f.Name == "empty.txt").Size);
		}

		/// <summary>
		/// Above the 10 MiB part size the upload goes in parts, which must join in order.
		/// </summary>
		[Fact]
		public async Task UploadMultipartFile()
		{
			var bucket = await NewBucket(Compatible(), "multipart");
			var content = new byte[S3PartUploadFileRequest.MIN_SINGLE_PART_SIZE + 300 * 1024];
			new Random(1).NextBytes(content);
			var response = await Upload(bucket, content, "/big.bin");
			Assert.Equal(content.Length, response.Size);
			Assert.Equal(content, await Download(bucket, "/big.bin"));
		}

		/// <summary>
		/// A source that fails after the first part, as a copy from another storage may: the
		/// upload reports the failure and is aborted, so no part stays stored.
		/// </summary>
		[Fact]
		public async Task UploadMultipartFailureAbortsUpload()
		{
			var bucket = await NewBucket(Compatible(), "multipart-abort");
			var stream = new FailingStream { Size = S3PartUploadFileRequest.MIN_SINGLE_PART_SIZE + 1 };
			var error = await Assert.ThrowsAsync<S3Error>(() => Call<S3UploadFileResponse?>(done => bucket.Upload(stream, "/big.bin", (r, res, e) => done(res, e))));
			Assert.Equal("source lost", error.S3Message);
			using (var http = new HttpClient()) {
				Assert.DoesNotContain("<Upload>", await http.GetStringAsync(EndPoint + "/" + bucket.Name() + "?uploads"));
			}
		}

		class FailingStream : S3UploadStream
		{
			int m_reads;
			public long Size { get; set; }
			public Lib.Data Read(int size)
			{
				if (m_reads++ == 1) throw new IOException("source lost");
				return new Lib.Data(new byte[size]);
			}
		}

		/// <summary>
		/// The downloaded file holds the object and is closed afterwards.
		/// </summary>
		[Fact]
		public async Task DownloadToLocalFile()
		{
			var bucket = await NewBucket(Compatible(), "download");
			await Upload(bucket, new Lib.Data("hello").Bytes, "/dir/hello.txt");
			var localPath = System.IO.Path.GetTempFileName();
			await Call<object>(done => bucket.Download("/dir/hello.txt", localPath, (r, e) => done(null, e)));
			using (var stream = new FileStream(localPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			using (var reader = new StreamReader(stream)) {
				Assert.Equal("hello", reader.ReadToEnd());
			}
			File.Delete(localPath);
		}

		[Fact]
		public async Task CreateDirectoryIsListedAsFolder()
		{
			var bucket = await NewBucket(Compatible(), "mkdir");
			await Call<object>(done => bucket.CreateDirectory("/photos", (r, e) => done(null, e)));
			var file = (await List(bucket, "/")).Single();
			Assert.Equal(("photos", true), (file.Name, file.IsDirectory));
		}

		[Fact]
		public async Task DeleteFile()
		{
			var bucket = await NewBucket(Compatible(), "delete-file");
			await Upload(bucket, new byte[] { 1 }, "/a.txt");
			await Upload(bucket, new byte[] { 1 }, "/b.txt");
			await Call<object>(done => bucket.Delete("/a.txt", (r, e) => done(null, e)));
			Assert.Equal(new[] { "b.txt" }, (await List(bucket, "/")).Select(f => f.Name).ToArray());
		}

		/// <summary>
		/// A multi-object delete, as a folder delete sends it, gives the deleted keys as its result.
		/// </summary>
		[Fact]
		public async Task DeleteMultipleGivesDeletedKeys()
		{
			var bucket = await NewBucket(Compatible(), "delete-multiple");
			await Upload(bucket, new byte[] { 1 }, "/a.txt");
			await Upload(bucket, new byte[] { 1 }, "/b.txt");
			var request = new S3DeleteMultipleRequest(new S3Info(true, "k", "s", false, "127.0.0.1", int.Parse(Port), "us-east-1"));
			await request.Request(bucket.Name(), bucket.RegionName(), new[] { "a.txt", "b.txt" });
			Assert.Equal(new[] { "a.txt", "b.txt" }, request.Result.Deleteds.OrderBy(k => k));
			Assert.Empty(await List(bucket, "/"));
		}

		[Fact]
		public async Task DeleteBucketWithContent()
		{
			var s3 = Compatible();
			var bucket = await NewBucket(s3, "delete-bucket");
			await Upload(bucket, new byte[] { 1 }, "/folder/a.txt");
			await Call<object>(done => s3.DeleteBucket(bucket.Name(), bucket.RegionName(), e => done(null, e)));
			var buckets = await Call<S3Bucket[]>(done => s3.Buckets((b, e) => done(b, e)));
			Assert.DoesNotContain(bucket.Name(), buckets.Select(b => b.Name()));
		}

		/// <summary>
		/// As fennerix sets a permission: read the ACL, add or drop the AllUsers READ grant, write
		/// it back.
		/// </summary>
		[Fact]
		public async Task SetAndGetPublicReadACL()
		{
			var bucket = await NewBucket(Compatible(), "acl");
			await Upload(bucket, new byte[] { 1 }, "/a.txt");
			Func<Grant, bool> isPublicRead = g => g.Grantee.Type == GranteeType.Group && g.Grantee.AsGroup().Group == GranteeGroupType.AllUsers && g.Permission == Permission.Read;

			var acl = await Call<S3ACL>(done => bucket.GetACL("/a.txt", (a, e) => done(a, e)));
			Assert.DoesNotContain(acl.Grants, g => isPublicRead(g));
			var grants = acl.Grants.Concat(new[] { new Grant(new GranteeGroup(GranteeGroupType.AllUsers), Permission.Read) }).ToArray();
			await Call<object>(done => bucket.SetACL("/a.txt", new S3ACL(acl.Owner, grants), e => done(null, e)));

			acl = await Call<S3ACL>(done => bucket.GetACL("/a.txt", (a, e) => done(a, e)));
			Assert.Contains(acl.Grants, g => isPublicRead(g));
			Assert.Contains(acl.Grants, g => g.Grantee.Type == GranteeType.User && g.Permission == Permission.FullControl);

			await Call<object>(done => bucket.SetACL("/a.txt", new S3ACL(acl.Owner, acl.Grants.Where(g => !isPublicRead(g)).ToArray()), e => done(null, e)));
			acl = await Call<S3ACL>(done => bucket.GetACL("/a.txt", (a, e) => done(a, e)));
			Assert.DoesNotContain(acl.Grants, g => isPublicRead(g));
		}

		/// <summary>
		/// An S3-compatible account signing with V2 runs the same jobs.
		/// </summary>
		[Fact]
		public async Task V2SignedAccountUploadsAndLists()
		{
			var s3 = Compatible(SignVersion.V2);
			var bucket = await NewBucket(s3, "sign-v2");
			await Upload(bucket, new byte[] { 1, 2 }, "/x/y.txt");
			Assert.Equal(new[] { "y.txt" }, (await List(bucket, "/x/")).Select(f => f.Name).ToArray());
			Assert.Equal(new byte[] { 1, 2 }, await Download(bucket, "/x/y.txt"));
		}
	}
}
