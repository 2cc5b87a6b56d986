using System;
using System.Text;
using System.Threading.Tasks;
using Lib;


namespace LibS3 {
  /// <summary>
  /// バケット作成リクエスト
  /// </summary>
  public class S3PutBucketRequest : S3Request {
    public S3PutBucketRequest(S3Info s3Info)
    : base(s3Info) {
    }

    /// <summary>
    /// バケットを作成します。
    /// </summary>
    /// <param name="bucketName">バケット名。</param>
    /// <param name="bucketRegionName">リージョン名。nullの場合、S3Infoのデフォルトになります。</param>
    public async Task<S3Bucket> Request(string bucketName, string bucketRegionName) {
      // The same region picks the endpoint, signs the request and goes into LocationConstraint, so
      // all three agree.
      string regionName = bucketRegionName ?? S3Info.RegionName;
      // An empty path gives "/bucket", the bucket itself and not a key inside it.
      string path = BuildPath(bucketName, "", null);

      // us-east-1 is the default location and S3 refuses it as a LocationConstraint, so that
      // region is created with no body.
      Data body = null;
      StringMap headers = null;
      if (regionName != "us-east-1") {
        string xml = "";
        xml += "<CreateBucketConfiguration xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\">";
        // The region is put in as is, with no XML escaping.
        xml += "<LocationConstraint>" + regionName + "</LocationConstraint>";
        xml += "</CreateBucketConfiguration>";
        body = new Data(Encoding.UTF8.GetBytes(xml));

        headers = new StringMap { { "Content-Type", "application/xml" } };
      }
      await RequestRest("PUT", regionName, path, body, headers, false);

      return new S3Bucket(S3Info, bucketName, regionName);
    }
  }
}
