/*
 * Lists one page of a bucket's keys. Request builds the query from the prefix, the marker and an
 * optional "/" delimiter, sends a GET, and turns the ListBucketResult into S3RawFile entries:
 * folder-like common prefixes first, then objects. IsTruncated reflects the last reply that
 * parsed, so a caller reads it after Request to know whether more pages follow.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Lib;

namespace LibS3 {
  /// <summary>
  /// S3のバケット一覧取得リクエスト。
  /// </summary>
  public class S3RawListBucketRequest : S3Request {
    public S3RawListBucketRequest(S3Info s3Info)
    : base(s3Info) {
    }


    public bool IsTruncated { get { return m_isTruncated; } }

    public async Task<S3RawFile[]> Request(string bucketName, string regionName, string prefix, string marker, bool useDelimiter) {
      // A null prefix is written as a bare "prefix" key; the marker is sent only when given, so
      // without one the listing starts at the beginning.
      var query = new StringMap { { "prefix", prefix } };
      if (marker != null) {
        query["marker"] = marker;
      }
      if (useDelimiter)
      {
        query["delimiter"] = "/";
      }
      string path = BuildPath(bucketName, "", query);
      S3RestResponse response = await RequestRest("GET", regionName, path, null, null, true);

      S3XmlDocument doc = ToXml(response.Body);
      try {
        var files = new System.Collections.Generic.List<S3RawFile>();
        S3XmlNode rootNode = doc.SelectSingleNode("/ListBucketResult", true);

        // Each common prefix becomes an entry with only Key set; an empty prefix is turned into
        // InvalidXml by the catch below.
        foreach (S3XmlNode node in rootNode.SelectNodes("CommonPrefixes"))
        {
          string key = node.SelectSingleNode("Prefix", true).InnerText;
          if (key.Length == 0)
          {
            throw new XmlException();
          }
          files.Add(new S3RawFile(key));
        }

        foreach (S3XmlNode node in rootNode.SelectNodes("Contents")) {
          string key = node.SelectSingleNode("Key", true).InnerText;
          string size = node.SelectSingleNode("Size", true).InnerText;
          string lastModified = node.SelectSingleNode("LastModified", true).InnerText;
          // A size that long.Parse rejects ends as InvalidXml; the date is kept as ToDate returns
          // it, so Modified may be null.
          long fileSize = long.Parse(size);
          files.Add(new S3RawFile(key, fileSize, S3Util.ToDate(lastModified, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'")));
        }

        // A missing IsTruncated element counts as false; only the exact text "true" counts as
        // truncated.
        string istruncated = rootNode.SelectSingleNode("IsTruncated", false)?.InnerText;
        m_isTruncated = (istruncated == "true");

        return files.ToArray();
      }
      catch (Exception) {
        throw S3Error.InvalidXml;
      }
    }
    bool m_isTruncated;

    /// <summary>
    /// サーバーから取得するファイルの情報。
    /// </summary>
    public struct S3RawFile {
      public string Key;
      public long? Size;
      public DateTimeOffset? Modified;

      /// <summary>
      /// 新しいS3RawFile構造体を作成します。
      /// </summary>
      /// <param name="key">キー。</param>
      /// <param name="size">サイズ。</param>
      /// <param name="modified">最終更新日時。</param>
      public S3RawFile(string key, long? size = null, DateTimeOffset? modified = null) {
        Key = key;
        Size = size;
        Modified = modified;
      }
    }
  }
}
