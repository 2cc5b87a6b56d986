/*
 * Signs S3 requests. S3Signer.Create picks a V2 or V4 signer, and SignHeader adds the host,
 * payload hash and timestamp headers, plus Content-MD5 for a non-empty PUT or POST body. It then
 * asks the subclass's Authorization for the signature and returns the URL with the full header set
 * in a SignedUrl. The protected helpers supply the hashes, HMAC, hex and timestamp formats and
 * query parsing that subclasses can build signatures from.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Lib;

namespace LibS3 {
  /// <summary>
  /// 署名処理結果。
  /// </summary>
  public struct SignedUrl {
    /// <summary>
    /// 署名文。
    /// </summary>
    public S3URL Url;

    /// <summary>
    /// 署名をもとに構築されたHTTPヘッダ。
    /// </summary>
    public StringMap Headers;

    /// <summary>
    /// 新しい署名付きURLヘッダ情報を作る。
    /// </summary>
    /// <param name="url">署名付きURL。</param>
    /// <param name="headers">ヘッダ情報。</param>
    public SignedUrl(S3URL url, StringMap headers) {
      this.Url = url;
      this.Headers = headers;
    }
  }

  /// <summary>
  /// AWS署名を行うクラス。
  /// </summary>
  public abstract class S3Signer {
    #region constructor

    /// <summary>
    /// サイン種別ごとのシグナルインスタンスを生成する。
    /// </summary>
    /// <param name="accessKeyID">アクセスキーID</param>
    /// <param name="secretAccessKey">シークレットアクセスキーデータ</param>
    /// <param name="regionName">リージョン名。nullの場合はus-east-1</param>
    /// <param name="signVersion">署名バージョン(正常に機能するのはV4のみ)</param>
    /// <returns>サイン種別に適合したクラスを返す</returns>
    public static S3Signer Create(string accessKeyID, string secretAccessKey, string regionName, SignVersion signVersion) {
      // Only V2 picks the V2 signer; every other value, V4 included, gets the V4 signer.
      if (signVersion == SignVersion.V2) {
        return new S3SignerV2(accessKeyID, secretAccessKey, regionName);
      }
      return new S3SignerV4(accessKeyID, secretAccessKey, regionName);
    }

    readonly protected string m_accessKeyID;
    readonly protected string m_secretAccessKey;
    readonly protected string m_regionName;
    readonly protected string m_serviceName = "s3";

    protected S3Signer(string accessKeyID, string secretAccessKey, string regionName) {
      this.m_accessKeyID = accessKeyID;
      this.m_secretAccessKey = secretAccessKey;
      this.m_regionName = regionName;
    }

    #endregion

    #region public method

    /// <summary>
    /// 特定のURLとHTTPメソッドに対してAWSの署名を行います。
    /// </summary>
    /// <param name="url">URL。</param>
    /// <param name="httpMethod">HTTPメソッド。</param>
    /// <param name="body">本文。</param>
    /// <param name="headers">ヘッダ。</param>
    public SignedUrl SignHeader(S3URL url, string httpMethod, Data body, StringMap headers = null) {
      // A null body is signed as empty data, so the payload hash is the SHA-256 of zero bytes.
      if (body == null) {
        body = new Data();
      }
      if (headers == null) {
        headers = new StringMap();
      }
      else {
        // コピーを取る。
        headers = headers.Clone();
      }

      //現在時刻。
      DateTimeOffset date = DateTimeOffset.Now;
      // A default port is left out of the host header: http on 80 or https on 443 signs just the
      // host name, while https on 8443 signs "host:8443".
      int? port = url.Port;
      if (port != null) {
        // 80/443を:80,:443で表現しないようにしているのです。
        if (url.Scheme == "http" && port == 80) {
          port = null;
        }
        if (url.Scheme == "https" && port == 443) {
          port = null;
        }
      }
      headers["host"] = url.Host + (port != null ? string.Format(":{0}", port.Value) : "");
      // Hex of the body hash, 64 lowercase characters for the 32-byte SHA-256.
      headers["x-amz-content-SHA256"] = ToHexString(SHA256(body));
      headers["x-amz-date"] = TimestampString(date);

      // Content-MD5 is added only for PUT or POST with a non-empty body, as the Base64 MD5 of the
      // bytes.
      if (httpMethod == "PUT" || httpMethod == "POST") {
        if (body.Length != 0) {
          headers["Content-MD5"] = MD5String(body);
        }
      }

      // The signature is computed after the headers above are set and with the same time as
      // x-amz-date, so the two agree; Authorization itself is not among the headers it signs.
      string auth = Authorization(url, httpMethod, body, headers, date);

      // 改めてコピーを取る。
      StringMap signedHeaders = headers.Clone();
      signedHeaders["Authorization"] = auth;
      // 改めてコピーを取る。
      foreach (string headerKey in headers.Keys) {
        signedHeaders[headerKey] = headers[headerKey];
      }

      return new SignedUrl(url, signedHeaders);
    }

    #endregion

    #region protected method

    protected Data SHA256(Data data) {
     using (SHA256CryptoServiceProvider crypto = new SHA256CryptoServiceProvider()) {
      return new Data(crypto.ComputeHash(data.Bytes));
     }
    }
    protected string SHA256(string text) {
      return ToHexString(SHA256(new Data(Encoding.UTF8.GetBytes(text))));
    }
    protected Data HMAC_SHA256(Data key, Data data) {
      using (HMACSHA256 crypto = new HMACSHA256(key.Bytes)) {
        return new Data(crypto.ComputeHash(data.Bytes));
      }
    }
    protected Data HMAC_SHA256(Data key, string text) {
      return HMAC_SHA256(key, new Data(Encoding.UTF8.GetBytes(text)));
    }

    /// <summary>
    /// 指定されたデータのMD5ハッシュを計算します。
    /// </summary>
    protected string MD5String(Data data) {
      using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider()) {
        var hashed = md5.ComputeHash(data.Bytes);
        return System.Convert.ToBase64String(hashed);
      }
    }

    protected string UriEncode(string text, bool encodedSlash) {
      return S3Util.UriEncode(text, encodedSlash);
    }

    protected StringMap UrlQueries(S3URL url) {
      var query = new StringMap();
      foreach (S3URL.QueryItem item in url.QueryItems) {
        // An item without "=" keeps a null value, so "?acl" and "?acl=" stay distinct.
        query[item.Key] = item.NoEqual ? null : item.Value;
      }
      return query;
    }

    /// <summary>
    /// UTC basic format: eight date digits, "T", six time digits and "Z"; TimestampStringYYYYMMDD
    /// keeps the first eight, which is the date alone.
    /// </summary>
    protected string TimestampString(DateTimeOffset date) {
      return date.UtcDateTime.ToString("yyyyMMddTHHmmssZ");
    }
    protected string TimestampStringYYYYMMDD(DateTimeOffset date) {
      return TimestampString(date).Substring(0, 8);
    }

    /// <summary>
    /// Two lowercase hex digits per byte, so the output is twice the byte count.
    /// </summary>
    protected string ToHexString(Data data) {
      string text = "";
      foreach (byte b in data.Bytes) {
        text += b.ToString("x2");
      }
      return text;
    }

    protected string Lowercase(string text) {
      return text.ToLower();
    }

    protected string Trim(string text) {
      return text.Trim();
    }

    /// <summary>
    /// True when every character is at or below 0x7F; an empty string gives true.
    /// </summary>
    protected bool IsAsciiString(String text) {
      foreach (char ch in text) {
        if (0x7f < ch) {
          return false;
        }
      }
      return true;
    }

    protected abstract string Authorization(S3URL url, string httpMethod, Data body, StringMap headers, DateTimeOffset date);

    #endregion
  }
}
