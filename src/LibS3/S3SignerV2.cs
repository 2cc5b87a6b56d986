using System;
using System.Linq;
using System.Security.Cryptography;
using Lib;

namespace LibS3 {
  /// <summary>
  /// AWS Signature Version 2: HMAC-SHA1 over method, Content-MD5, Content-Type, Date, the x-amz-
  /// headers and the resource with its sub-resources.
  /// </summary>
  public class S3SignerV2 : S3Signer {
    /// <summary>
    /// Query items that belong to the signed resource; all others are left out.
    /// </summary>
    static readonly string[] SubResources = {
      "acl", "cors", "delete", "lifecycle", "location", "logging", "notification", "partNumber", "policy",
      "requestPayment", "response-cache-control", "response-content-disposition", "response-content-encoding",
      "response-content-language", "response-content-type", "response-expires", "restore", "tagging", "torrent",
      "uploadId", "uploads", "versionId", "versioning", "versions", "website"
    };

    public S3SignerV2(string accessKeyID, string secretAccessKey, string regionName)
    : base(accessKeyID, secretAccessKey, regionName) {
    }

    protected override string Authorization(S3URL url, string httpMethod, Data body, StringMap headers, DateTimeOffset date) {
      // An x-amz-date header is signed among the x-amz- headers, and the Date line stays empty.
      string amzHeaders = "";
      foreach (var pair in headers.Select(pair => new { Name = Lowercase(pair.Key), pair.Value }).Where(pair => pair.Name.StartsWith("x-amz-")).OrderBy(pair => pair.Name, StringComparer.Ordinal)) {
        amzHeaders += pair.Name + ":" + Trim(pair.Value ?? "") + "\n";
      }
      string dateValue = headers.Keys.Any(name => Lowercase(name) == "x-amz-date") ? "" : Header(headers, "date");

      var subResources = url.QueryItems.Where(item => SubResources.Contains(item.Key)).OrderBy(item => item.Key, StringComparer.Ordinal)
        .Select(item => item.NoEqual ? item.Key : item.Key + "=" + item.Value).ToArray();
      string resource = UriEncode(url.Path.Length == 0 ? "/" : url.Path, false) + (subResources.Length != 0 ? "?" + string.Join("&", subResources) : "");

      string stringToSign =
        httpMethod + "\n" +
        Header(headers, "content-md5") + "\n" +
        Header(headers, "content-type") + "\n" +
        dateValue + "\n" +
        amzHeaders +
        resource;

      var hmac = new HMACSHA1(new Data(m_secretAccessKey).Bytes);
      string signature = Convert.ToBase64String(hmac.ComputeHash(new Data(stringToSign).Bytes));
      return "AWS " + m_accessKeyID + ":" + signature;
    }

    string Header(StringMap headers, string lowercaseName) {
      return headers.FirstOrDefault(pair => Lowercase(pair.Key) == lowercaseName).Value ?? "";
    }
  }
}
