using System;
using System.Linq;
using System.Threading.Tasks;
using Lib;
using LibS3;
using Xunit;
using static fennerix.Tests.LibS3Tests.S3Stand;

namespace fennerix.Tests.LibS3Tests
{
	/// <summary>
	/// The rules the S3 jobs rest on: URI encoding, request signing, error replies.
	/// </summary>
	public class S3RuleTests
	{
		const string AccessKey = "AKIAIOSFODNN7EXAMPLE";
		const string SecretKey = "wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY";

		class SignerV4 : S3SignerV4
		{
			public SignerV4() : base(AccessKey, SecretKey, "us-east-1") { }
			public string Sign(string url, string method, StringMap headers, DateTimeOffset date) { return Authorization(new S3URL(url), method, new Data(), headers, date); }
		}

		class SignerV2 : S3SignerV2
		{
			public SignerV2() : base(AccessKey, SecretKey, "us-east-1") { }
			public string Sign(string url, string method, StringMap headers) { return Authorization(new S3URL(url), method, new Data(), headers, DateTimeOffset.Now); }
		}

		[Fact]
		public void UriEncodeKeepsOnlyUnreservedCharacters()
		{
			Assert.Equal("photos/a%20b%2Bc~%C3%BC.jpg", S3Util.UriEncode("photos/a b+c~ü.jpg"));
			Assert.Equal("a%2Fb%3D%26", S3Util.UriEncode("a/b=&", true));
		}

		/// <summary>
		/// An Amazon S3 account signs for the region its end point names, dual-stack ones included.
		/// </summary>
		[Fact]
		public void RegionNameComesFromEndPoint()
		{
			Assert.Equal("eu-west-1", S3.ExtractRegionNameFrom("https://s3-eu-west-1.amazonaws.com/"));
			Assert.Equal("ap-south-1", S3.ExtractRegionNameFrom("s3.dualstack.ap-south-1.amazonaws.com"));
			Assert.Equal("ap-south-1", S3.ExtractRegionNameFrom("photos.s3.dualstack.ap-south-1.amazonaws.com"));
		}

		/// <summary>
		/// Key names with spaces, '+', '%' and non-ASCII letters reach the server as written.
		/// </summary>
		[Fact]
		public async Task KeyWithReservedCharactersRoundTrips()
		{
			var bucket = await NewBucket(Compatible(), "encoding");
			var name = "a b+c%20&ü=.txt";
			await Upload(bucket, new byte[] { 7 }, "/dir x/" + name);
			Assert.Equal(new[] { name }, (await List(bucket, "/dir x/")).Select(f => f.Name).ToArray());
			Assert.Equal(new byte[] { 7 }, await Download(bucket, "/dir x/" + name));
		}

		/// <summary>
		/// AWS's published Signature Version 4 example for S3 (GET Object with a Range header).
		/// </summary>
		[Fact]
		public void V4SignatureMatchesAwsExample()
		{
			var headers = new StringMap {
				{ "host", "examplebucket.s3.amazonaws.com" },
				{ "Range", "bytes=0-9" },
				{ "x-amz-content-SHA256", "e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855" },
				{ "x-amz-date", "20130524T000000Z" },
			};
			var date = new DateTimeOffset(2013, 5, 24, 0, 0, 0, TimeSpan.Zero);
			Assert.Equal(
				"AWS4-HMAC-SHA256 Credential=AKIAIOSFODNN7EXAMPLE/20130524/us-east-1/s3/aws4_request, SignedHeaders=host;range;x-amz-content-sha256;x-amz-date, Signature=f0e8bdb87c964420e857bd35b5d6ed310bd44f0170aba48dd91039c6036bdb41",
				new SignerV4().Sign("https://examplebucket.s3.amazonaws.com/test.txt", "GET", headers, date));
		}

		/// <summary>
		/// AWS's published Signature Version 2 examples: a GET, a sub-resource (?acl) and a PUT
		/// with Content-Type.
		/// </summary>
		[Fact]
		public void V2SignatureMatchesAwsExamples()
		{
			var signer = new SignerV2();
			Assert.Equal("AWS AKIAIOSFODNN7EXAMPLE:bWq2s1WEIj+Ydj0vQ697zp+IXMU=",
				signer.Sign("http://s3.amazonaws.com/johnsmith/photos/puppy.jpg", "GET", new StringMap { { "Date", "Tue, 27 Mar 2007 19:36:42 +0000" } }));
			Assert.Equal("AWS AKIAIOSFODNN7EXAMPLE:c2WLPFtWHVgbEmeEG93a4cG37dM=",
				signer.Sign("http://s3.amazonaws.com/johnsmith/?acl", "GET", new StringMap { { "Date", "Tue, 27 Mar 2007 19:44:46 +0000" } }));
			Assert.Equal("AWS AKIAIOSFODNN7EXAMPLE:MyyxeRY7whkBe+bq8fHCL/2kKUg=",
				signer.Sign("http://s3.amazonaws.com/johnsmith/photos/puppy.jpg", "PUT", new StringMap { { "Content-Type", "image/jpeg" }, { "Date", "Tue, 27 Mar 2007 21:15:45 +0000" } }));
		}

		/// <summary>
		/// An XML error reply gives an S3Error with the server's code.
		/// </summary>
		[Fact]
		public async Task XmlErrorReplyBecomesS3Error()
		{
			var bucket = new S3Bucket(new S3Info(true, "k", "s", false, "127.0.0.1", int.Parse(Port), "us-east-1"), UniqueName("missing"), "us-east-1");
			var error = await Assert.ThrowsAsync<S3Error>(() => List(bucket, "/"));
			Assert.Equal("NoSuchBucket", error.Code);
		}
	}
}
