/*
 * Asks for a bucket's region with GET on the "location" query, sent without a region; an empty
 * LocationConstraint maps to us-east-1.
 */
using System;
using System.Threading.Tasks;

using Lib;

namespace LibS3 {
  public class S3GetBucketLocationRequest : S3Request {
    public S3GetBucketLocationRequest(S3Info s3Info) : base(s3Info) { }

    public async Task<string> Request(string bucketName) {
      var resource = BuildPath(bucketName, "", new StringMap() { { "location", "" } });

      var response = await RequestRest("GET", null, resource, null, null, true, null);
      var xmlBody = ToXml(response.Body);
      try {
        var location = xmlBody.SelectSingleNode("/LocationConstraint", true).InnerText;
        if (location.Length == 0) {
          location = "us-east-1";
        }
        return location;
      }catch{
        throw S3Error.InvalidXml;
      }
    }
  }
}
