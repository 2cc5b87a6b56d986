using System;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using Lib;
using System.Collections.Generic;
using System.Threading;

namespace LibS3 {
  /// <summary>
  ///S3にアクセスするためのREST通信部分をカプセル化します。
  /// </summary>
  public class S3Rest {
    #region constructor

    /// <summary>
    /// Each S3Rest owns its own HTTP client, released in Cleanup.
    /// </summary>
    public S3Rest(S3Info s3Info) {
      m_s3Info = s3Info;
      m_httpClient = new Lib.HttpClient();
    }

    #endregion


    #region public member

    /// <summary>
    /// us-east-1 uses the plain endpoint; other regions use the "s3-" host form below.
    /// </summary>
    public readonly string DefaultRegion = "us-east-1";
    public readonly string DefaultEndPoint = "s3.amazonaws.com";


    #endregion

    #region public method

    /// <summary>
    /// リクエストを実行します。
    /// </summary>
    /// <param name="method">HTTPメソッド。</param>
    /// <param name="regionName">リージョン名。nullの場合はS3Infoのデフォルトを使用します。</param>
    /// <param name="path">パス。</param>
    /// <param name="body">本文データ。</param>
    /// <param name="headers">ヘッダデータ。</param>
    public async Task<S3RestResponse> Request(string method, string regionName, string path, Data body, StringMap headers, S3DownloadStream downloadStream) {
      // With a caller's stream a success body goes there and Body in the response stays null.
      if (downloadStream != null) {
        m_downloadStream = downloadStream;
      }
      else {
        m_defaultDownloadStream = new S3MemoryDownloadStream();
        m_downloadStream = m_defaultDownloadStream;
      }

      string endPoint = "";
      string actualRegionName = "";
      // A compatible server always gets its own endpoint and region, whatever region is passed in.
      if (m_s3Info.IsCompatible) {
        // 互換サーバーの場合、そちらを直接叩く。
        endPoint = m_s3Info.EndPoint;
        actualRegionName = m_s3Info.RegionName;
      }
      else if (regionName != null) {
        // リージョン指定が与えられている場合は、それを使う。
        endPoint = (regionName == DefaultRegion ? DefaultEndPoint : ("s3-" + regionName + ".amazonaws.com"));
        actualRegionName = regionName;
      }
      else {
        // 指定がない場合はs3Infoオブジェクトのリージョンを使う。
        endPoint = m_s3Info.EndPoint;
        actualRegionName = m_s3Info.RegionName;
      }

      // URLを生成。
      string scheme = m_s3Info.UseSecure ? "https" : "http";
      int? port = m_s3Info.Port;
      // path must already start with "/", since it goes right after the host or port.
      S3URL url = new S3URL(scheme + "://" + endPoint + (port != null ? ":" + port : "") + path);


      // 署名を算出。
      var signedUrl = S3Signer.Create(m_s3Info.AccessKeyID, m_s3Info.SecretAccessKey, actualRegionName, m_s3Info.SignVersion).SignHeader(
      url,
      method,
      body,
      headers);
      // 署名付きURLを生成し、リクエストを生成。
      string targetUrl = signedUrl.Url.EncodedAbsoluteString;

      Lib.HttpRequestMessage req = new Lib.HttpRequestMessage(method, targetUrl);
      if (body != null) {
        req.Content = Lib.HttpRequestMessage.ToHttpContent(body);
        // Progress reads this for uploads, and it stays at 0 for now.
        m_uploadPercent = 0;
      }
      if (headers != null) {
        foreach (string headerName in headers.Keys) {
          req.AddHeader(headerName, headers[headerName]);
        }
      }


      foreach (var pair in signedUrl.Headers) {
        // Signed headers are added without validation so values such as Authorization go through
        // as computed.
        req.TryAddHeaderWithoutValidation(pair.Key, pair.Value);
      }

      m_cancel = new System.Threading.CancellationTokenSource();
      HttpResponseMessage response = null;
      try {
        // ResponseHeadersRead lets the body be read in chunks below, so download progress can be
        // tracked.
        response = await m_httpClient.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, m_cancel.Token);
        // An error reply's body goes to the built-in memory stream, where the error is read from,
        // and never into the caller's stream.
        if (!response.IsSuccessStatusCode) {
          m_defaultDownloadStream = new S3MemoryDownloadStream();
          m_downloadStream = m_defaultDownloadStream;
        }

        long? contentLength = response.Content.Headers.ContentLength;

        var stream = await response.Content.ReadAsStreamAsync();
        // An int count limits the tracked length to about 2 GB.
        int length = 0;
        byte[] buff = new byte[1024 * 1024];
        while (true) {
          int cc = await stream.ReadAsync(buff, 0, buff.Length, m_cancel.Token);
          length += cc;
          // Without a Content-Length, or when it is 0, progress stays put until the end of the
          // loop.
          if (contentLength != null && contentLength != 0) {
            m_downloadPercent = 100.0 * length / contentLength.Value;
          }
          // The read returning 0 marks the end of the body; the count is added first so progress
          // reaches 100%.
          if (cc == 0) {
            break;
          }

          m_downloadStream.Write(new Data(buff, 0, cc));
        }
        m_downloadPercent = 100;
        return BuildRestResponse(response);
      }
      finally {
        // Cleared after the send so Abort does nothing on a finished request. Disposing the
        // response releases its connection, whether the body was read to the end or not.
        m_cancel = null;
        response?.Dispose();
      }
    }

    public void Abort() {
      m_cancel?.Cancel();
    }

    public void Cleanup() {
      // Disposes the HTTP client, so this S3Rest cannot send again afterwards.
      m_cancel?.Dispose();
      m_httpClient.Dispose();
    }

    public S3Progress Progress() {
      // Upload progress is used whenever a body was sent; otherwise download progress.
      return new S3Progress(m_uploadPercent ?? m_downloadPercent);
    }

    #endregion

    #region private member


    S3Info m_s3Info;

    Lib.HttpClient m_httpClient;


    System.Threading.CancellationTokenSource m_cancel;

    S3DownloadStream m_downloadStream;

    S3MemoryDownloadStream m_defaultDownloadStream;



    /// <summary>
    /// アップロードの進捗情報([0.0, 100.0]%)
    /// </summary>
    double? m_uploadPercent;
    /// <summary>
    /// ダウンロードの進捗情報([0.0, 100.0]%)
    /// </summary>
    double m_downloadPercent;

    #endregion

    #region private method

    private S3RestResponse BuildRestResponse(HttpResponseMessage httpResponse) {
      S3RestResponse response = default(S3RestResponse);

      var responseHeaders = httpResponse.Headers;
      string contentType = httpResponse.Content.Headers.ContentType?.MediaType;
      string eTag = (responseHeaders.ETag != null ? responseHeaders.ETag.Tag : null);
      response.HttpStatus = (int)httpResponse.StatusCode;
      response.ContentType = contentType;
      response.ETag = eTag;
      response.Headers = new StringMap();

      // Body is set only for the built-in memory stream; with a caller's stream it stays null on
      // success.
      response.Body = m_defaultDownloadStream?.Data;
      foreach(var pair in responseHeaders) {
        if (pair.Value != null) {
          // Several values of one header are joined with "; ".
          response.Headers[pair.Key] = JoinHttpHeaderString(pair.Value);
        }
      }
      return response;
    }

    /// <summary>
    /// HTTPヘッダの値を"; "で結合して、文字列にします。
    /// nullの場合はnullを返します。
    /// </summary>
    private string JoinHttpHeaderString(IEnumerable<string> values) {
      if (values == null) {
        return null;
      }
      return string.Join("; ", values);
    }

    #endregion
  }
}
