/*
 * Builds a Version 4 Authorization header: a canonical request made of method, path, sorted query,
 * headers and payload hash is hashed into a string to sign, which an HMAC-SHA256 key derived from
 * the secret, the day, the region and the service signs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Lib;

namespace LibS3 {
  /// <summary>
  /// AWS Signature Version 4 in the Authorization header. Every header handed in is signed.
  /// </summary>
  public class S3SignerV4 : S3Signer {
    public S3SignerV4(string accessKeyID, string secretAccessKey, string regionName)
    : base(accessKeyID, secretAccessKey, regionName) {
    }

    protected override string Authorization(S3URL url, string httpMethod, Data body, StringMap headers, DateTimeOffset date) {
      string regionName = m_regionName ?? "us-east-1";
      string scope = TimestampStringYYYYMMDD(date) + "/" + regionName + "/" + m_serviceName + "/aws4_request";

      var names = headers.Keys.Select(name => Lowercase(name)).OrderBy(name => name, StringComparer.Ordinal).ToArray();
      string canonicalHeaders = "";
      foreach (string name in names) {
        string value = headers.First(pair => Lowercase(pair.Key) == name).Value ?? "";
        // Runs of spaces inside a value shrink to one, so "a   b" is signed as "a b".
        canonicalHeaders += name + ":" + Regex.Replace(Trim(value), " +", " ") + "\n";
      }
      string signedHeaders = string.Join(";", names);

      // Key and value are encoded first, then the joined "key=value" strings are sorted as a
      // whole.
      var queries = UrlQueries(url).Select(pair => UriEncode(pair.Key, true) + "=" + UriEncode(pair.Value ?? "", true)).OrderBy(item => item, StringComparer.Ordinal);
      string path = url.Path.Length == 0 ? "/" : url.Path;

      string canonicalRequest =
        httpMethod + "\n" +
        UriEncode(path, false) + "\n" +
        string.Join("&", queries) + "\n" +
        canonicalHeaders + "\n" +
        signedHeaders + "\n" +
        (headers["x-amz-content-SHA256"] ?? ToHexString(SHA256(body)));

      string stringToSign =
        "AWS4-HMAC-SHA256\n" +
        TimestampString(date) + "\n" +
        scope + "\n" +
        SHA256(canonicalRequest);

      // Each HMAC step keys the next, so a different date, region or service yields a different
      // signing key.
      Data key = new Data("AWS4" + m_secretAccessKey);
      key = HMAC_SHA256(key, TimestampStringYYYYMMDD(date));
      key = HMAC_SHA256(key, regionName);
      key = HMAC_SHA256(key, m_serviceName);
      key = HMAC_SHA256(key, "aws4_request");
      string signature = ToHexString(HMAC_SHA256(key, stringToSign));

      return "AWS4-HMAC-SHA256 Credential=" + m_accessKeyID + "/" + scope + ", SignedHeaders=" + signedHeaders + ", Signature=" + signature;
    }
  }
}
