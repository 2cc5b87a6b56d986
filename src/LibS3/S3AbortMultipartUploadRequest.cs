/*
 * Aborts a multipart upload by sending DELETE to the object's path with the upload's ID as the
 * uploadId query parameter, through the S3Request REST helper.
 */
using System;
using System.Threading.Tasks;

namespace LibS3
{
	// see also 
	// http://docs.aws.amazon.com/AmazonS3/latest/API/mpUploadAbort.html
	public class S3AbortMultipartUploadRequest : S3Request
	{
		public S3AbortMultipartUploadRequest(S3Info s3Info) : base(s3Info)
		{
		}

		public async Task Request(string bucketName, string regionName, string remotePath, string uploadId)
		{
			var path = BuildPath(bucketName, remotePath, new Lib.StringMap {{ "uploadId", uploadId }});
			await RequestRest("DELETE", regionName, path, null, null, false, null);
		}
	}
}
