/*
 * Fetches the account's bucket list with a GET on the root path in the default region, and turns
 * each Bucket element of the ListAllMyBucketsResult reply into a BucketInfo holding its name and
 * creation time. RequestRest already rejects a non-2xx status or a body that is not XML. Any
 * failure while reading the nodes, such as a missing Name or CreationDate or a date that does not
 * parse, is reported as S3Error.InvalidXml. A reply with no Bucket elements gives an empty array.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;


namespace LibS3 {
  /// <summary>
  /// S3のバケット一覧取得リクエスト。
  /// </summary>
  public class S3ListBucketsRequest : S3Request {
    public S3ListBucketsRequest(S3Info s3Info)
    : base(s3Info) {
    }

    public async Task<BucketInfo[]> Request() {
      S3RestResponse response = await RequestRest("GET", null, "/", null, null, true);

      S3XmlDocument doc = ToXml(response.Body);

      var result = new List<BucketInfo>();

      try {
        var nodes = doc.SelectNodes("/ListAllMyBucketsResult/Buckets/Bucket");
        foreach (S3XmlNode node in nodes) {
          string name = node.SelectSingleNode("Name", true).InnerText;
          // The date must carry milliseconds and a trailing Z; a null result from ToDate is
          // treated as invalid XML.
          DateTimeOffset? creation = S3Util.ToDate(node.SelectSingleNode("CreationDate", true).InnerText, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
          if (creation == null) {
            throw S3Error.InvalidXml;
          }
          result.Add(new BucketInfo(name, (DateTimeOffset)creation));
        }
      }
      catch (Exception) {
        throw S3Error.InvalidXml;
      }

      return result.ToArray();
    }

    /// <summary>
    /// リスト情報。
    /// </summary>
    public struct BucketInfo {
      /// <summary>
      /// バケットの名前。
      /// </summary>
      public string Name;

      /// <summary>
      /// バケットの作成日時。
      /// </summary>
      public System.DateTimeOffset Creation;

      /// <summary>
      /// 新しいBucketInfo構造体を作成します。
      /// </summary>
      /// <param name="name">バケットの名前。</param>
      /// <param name="creation">バケットの作成日時。</param>
      public BucketInfo(string name, DateTimeOffset creation) {
        Name = name;
        Creation = creation;
      }
    }
  }
}
