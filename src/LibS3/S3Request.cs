using System.Threading.Tasks;
using Lib;
using System;

namespace LibS3 {
  /// <summary>
  /// S3リクエストのインターフェースクラス。
  /// 具体的なリクエスト内容は各補助クラスで処理する。
  /// </summary>
  public class S3Request {
    #region constructor

    /// <summary>
    /// 新しいリクエストを作成します。
    /// </summary>
    /// <param name="s3Info">S3情報</param>
    public S3Request(S3Info s3Info) {
      // Each request object keeps one S3Info for every call it makes.
      m_s3Info = s3Info;
    }

    #endregion


    #region member

    /// <summary>
    /// 設定されたS3Info。
    /// </summary>
    public S3Info S3Info { get { return m_s3Info; } }


    /// <summary>
    /// このリクエストが送信されたかどうかを取得します。
    /// </summary>
    public virtual bool IsRequested { get { return m_rest != null; } }

    #endregion

    #region public method

    /// <summary>
    /// リクエストを送信します。
    /// </summary>
    /// <param name="method">HTTPメソッド。</param>
    /// <param name="regionName">リージョン名。nullの場合はS3Infoのデフォルトを使用します。</param>
    /// <param name="path">パス。</param>
    /// <param name="body">本文データ。</param>
    /// <param name="headers">ヘッダデータ。</param>
    /// <param name="requireXmlResponse">Xmlレスポンスを受け取る場合はtrue。</param>
    /// <returns>サーバーからのレスポンス。</returns>
    public async Task<S3RestResponse> RequestRest(string method, string regionName, string path, Data body, StringMap headers, bool requireXmlResponse, S3DownloadStream downloadStream = null) {
      // Signing and sending both expect a header map, so an empty one is made here.
      if (headers == null) {
        headers = new StringMap();
      }
      // A new S3Rest per call, so Cancel and Progress always act on the transfer now running.
      m_rest = new S3Rest(m_s3Info);
      m_completed = false;
      S3RestResponse res = await m_rest.Request(method, regionName, path, body, headers, downloadStream);
      // Released and cleared before the status check, so IsRequested is false again even when an
      // error is thrown.
      m_rest.Cleanup();
      m_rest = null;
      m_completed = true;

      // Transport success is not enough; status and, when asked for, an XML body decide whether
      // the call counts as failed.
      S3Error error = ToS3Error(res, requireXmlResponse);
      if (error != null) {
        throw error;
      }
      return res;
    }

    /// <summary>
    /// 進行中の処理をキャンセルする。
    /// </summary>
    public virtual void Cancel() {
      // Does nothing once the request has finished, as m_rest is then null.
      if (m_rest != null) {
        m_rest.Abort();
      }
    }

    /// <summary>
    /// 処理終了後のキャンセル後始末を行う。
    /// </summary>
    public virtual void Cleanup() {
      // Reaches only a transfer still running or failed; a completed one was released as it ended.
      if (m_rest != null) {
        m_rest.Cleanup();
      }
    }

    /// <summary>
    /// 進捗情報を取得します。
    /// </summary>
    public virtual S3Progress? Progress() {
      // Before any request m_rest is null, so the result is null and not 0%.
      if (!m_completed) {
        return m_rest?.Progress();
      }
      return new S3Progress(100);
    }
    #endregion

    #region protected member

    /// <summary>
    /// レスポンスからエラーを判定して返します。
    /// </summary>
    /// <param name="response">サーバーからのレスポンス。</param>
    /// <param name="requireXmlResponse">Xmlレスポンスを要求。</param>
    protected S3Error ToS3Error(S3RestResponse response, bool requireXmlResponse = false) {
      // A missing status is reported as a generic HTTP error.
      if (response.HttpStatus == null) {
        return new S3Error("HTTPError", "Unknown HTTP error", "", "");
      }
      if (200 <= response.HttpStatus && response.HttpStatus < 300) {
        // ステータスは正常なので、Xmlレスポンスが必要かどうか。
        if (requireXmlResponse) {
          // A 2xx with no body or unparsable XML fails when XML was asked for.
          if (response.Body != null && TryToXml(response.Body) != null) {
            return null;
          }
          S3Logger.Debug(TryToXml(response.Body)?.OuterXml ?? "");
          return new S3Error("InvalidXML", string.Format("HTTP error status:{0} invalid response xml", response.HttpStatus), "", "");
        }
        else {
          return null;
        }
      }

      S3Error error;
      // Only XML error bodies are parsed into S3Error fields; other bodies give a status-only
      // error.
      if (response.ContentType == "application/xml" && response.Body != null) {
        try {
          S3XmlDocument doc = ToXml(response.Body);
          S3Logger.Debug(doc.OuterXml);
          error = new S3Error(doc);
        }
        catch (Exception) {
          error = new S3Error("InvalidXML", string.Format("HTTP error status:{0} invalid response xml", response.HttpStatus), "", "");
        }
      }
      else {
        return new S3Error("HTTPError", string.Format("HTTP error status:{0}", response.HttpStatus), "", "");
      }
      return error;
    }

    /// <summary>
    /// バイトデータをXmlドキュメントに変換する。
    /// </summary>
    /// <param name="data">xml部のバイナリバッファ</param>
    /// <returns>xmlドキュメント</returns>
    protected S3XmlDocument ToXml(Data data) {
      try {
        return S3XmlDocument.Create(data);
      }
      catch (Exception) {
        // Any parse failure becomes one InvalidXml error, whatever the cause.
        throw S3Error.InvalidXml;
      }
    }

    /// <summary>
    /// バイトデータをXmlドキュメントに変換する。出来ない場合はnull。
    /// </summary>
    /// <param name="data">xml部のバイナリバッファ</param>
    protected S3XmlDocument TryToXml(Data data) {
      if (data == null) {
        // TryToXml hands back null instead of throwing, so callers can use it as a check.
        return null;
      }
      try {
        return ToXml(data);
      }
      catch (S3Error) {
      }
      return null;
    }

    /// <summary>
    /// URLに利用可能なパスを組み立てる。
    /// </summary>
    /// <param name="bucketName">バケット名</param>
    /// <param name="path">パス</param>
    /// <param name="queries">クエリ情報</param>
    protected string BuildPath(string bucketName, string path, StringMap queries) {
      // The path and the values are URL-encoded here, so a '&' or '?' in a key or a prefix stays
      // part of it; S3URL decodes them again.
      string query = "";
      if (queries != null) {
        foreach(string key in queries.Keys) {
          string val = queries[key];
          query += (query.Length == 0 ? "?" : "&");
          // A null value writes the key alone. Example: {acl:null} gives "?acl";
          // {prefix:"a",marker:"b"} gives "?prefix=a&marker=b".
          query += (val == null ? key : string.Format("{0}={1}", key, S3Util.UriEncode(val, true)));
        }
      }
      // path must begin with "/" or be empty, since it is joined right after the bucket name.
      return "/" + bucketName + S3Util.UriEncode(path) + query;
    }

    protected class Redirect {
      public string EndPoint;
      public string Bucket;
      public Redirect(string endPoint, string bucket) {
        this.EndPoint = endPoint;
        this.Bucket = bucket;
      }
    }
    /// <summary>
    /// Only a 3xx reply whose XML Error has both Endpoint and Bucket gives a Redirect; anything
    /// else gives null.
    /// </summary>
    protected Redirect RedirectResponse(S3RestResponse response) {
      if (response.HttpStatus != null) {
        int status = (int)response.HttpStatus;
        if (300 <= status && status <= 399) {
          // リダイレクト
          if (response.ContentType == "application/xml" && response.Body != null) {
            try {
              S3XmlDocument doc = ToXml(response.Body);
              S3XmlNode node = doc.SelectSingleNode("/Error", false);
              if (node != null) {
                string endpoint = node.SelectSingleNode("Endpoint", false)?.InnerText;
                string bucket = node.SelectSingleNode("Bucket", false)?.InnerText;
                if (endpoint != null && bucket != null) {
                  // エンドポイントが渡された。
                  return new Redirect(endpoint, bucket);
                }
              }
            }
            catch {
            }
          }
        }
      }
      return null;
    }
    #endregion

    #region private member

    readonly S3Info m_s3Info;

    /// <summary>
    /// このリクエストに関連するストラクチャ。
    /// </summary>
    S3Rest m_rest;
    bool m_completed;

    #endregion
  }
}
