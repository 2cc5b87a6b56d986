/*
 * Runs HTTP requests on a background task and reports each result through a completion callback,
 * while tracking upload and download progress that another thread can poll. Request resets the
 * progress and the cancellation source, then sends the request so that it returns as soon as the
 * headers arrive. It reads the body in chunks and builds a RestResponse with the status, media
 * type and body; any exception goes to the callback as the error instead. A lock guards the
 * progress values and the current cancellation source, which Abort cancels and Cleanup disposes
 * along with the client.
 */
using System;
using Lib;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Http;

namespace fennerix
{
    class Rest
    {
        /// <summary>
        /// One client is shared by every request made through this instance.
        /// </summary>
        Lib.HttpClient m_httpClient;

        CancellationTokenSource m_cancel;

        object m_mutex = new object();

        double m_downloadPercent;
        double m_uploadPercent;

        public Rest()
        {
            m_httpClient = new Lib.HttpClient();
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        public void Request(string method, string url, StringMap headers, Data body, Action<RestResponse> completion)
        {
            // Overwrites the previous source without disposing it, so Abort only reaches the
            // newest request; each request keeps its own source for its token.
            var cancel = new CancellationTokenSource();
            m_cancel = cancel;
            m_downloadPercent = 0;

            var request = new Lib.HttpRequestMessage(method, url);

            // リクエストボディ
            if (body != null)
            {
                request.Content = Lib.HttpRequestMessage.ToHttpContent(body);
                m_uploadPercent = 0;
            }
            else
            {
                // With no body, the upload counts as finished from the start, so Progress begins
                // at 50.
                m_uploadPercent = 100;
            }

            // HTTPヘッダ
            foreach (var name in headers.Keys)
            {
                // headers must not be null, since its keys are enumerated here.
                request.AddHeader(name, headers[name]);
            }

            RestResponse result = new RestResponse();

            // The transfer and the completion callback both run on a thread-pool thread, not on
            // the caller's thread.
            Task.Run(async () =>
            {
                try
                {
                    // ResponseHeadersRead returns once the headers arrive, so the body can be
                    // streamed below and download progress can be tracked.
                    var response = await m_httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                    // Once the response has arrived, the upload is complete.
                    lock (m_mutex)
                    {
                        m_uploadPercent = 100;
                    }

                    // Null when the response has no Content-Length header.
                    var total = response.Content.Headers.ContentLength;
                    var rawStream = await response.Content.ReadAsStreamAsync();

                    Data responseBody = new Data();

                    var length = 0;
                    // A single 1 MiB buffer is reused for every read.
                    byte[] tmp = new byte[1024 * 1024];
                    for(; ; )
                    {
                        var n = await rawStream.ReadAsync(tmp, 0, tmp.Length, cancel.Token);
                        length += n;
                        // An unknown or zero length leaves the download at 0 until it is set to
                        // 100 at the end. With a total of 4,000,000 bytes, the first full read of
                        // 1,048,576 gives about 26.2.
                        if(total != null && total != 0)
                        {
                            lock (m_mutex)
                            {
                                m_downloadPercent = 100.0 * length / total.Value;
                            }
                        }
                        // A read of 0 bytes marks the end of the stream.
                        if(n == 0)
                        {
                            break;
                        }

                        responseBody.Append(tmp, 0, n);
                    }

                    lock (m_mutex)
                    {
                        m_downloadPercent = 100.0;
                    }

                    completion(BuildRestResponse(response, responseBody));
                }
                catch (Exception e)
                {
                    // Cancelling through Abort also ends up here as an exception, so an aborted
                    // request reaches the callback with error set and no status.
                    result.error = e;
                    completion(result);
                }
                finally
                {
                    // Cleared under the lock so that Abort and Cleanup never see a source from a
                    // request that has finished; a newer request's source stays.
                    lock (m_mutex)
                    {
                        if (m_cancel == cancel)
                        {
                            m_cancel = null;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        public void Abort()
        {
            CancellationTokenSource cancel = null;
            lock (m_mutex)
            {
                cancel = m_cancel;
            }
            // The source is copied under the lock and cancelled outside it.
            cancel?.Cancel();
        }

        public void Cleanup()
        {
            CancellationTokenSource cancel = null;
            lock (m_mutex)
            {
                cancel = m_cancel;
            }
            cancel?.Dispose();

            m_httpClient.Dispose();
        }

        /// <summary>
        /// 進捗状況
        /// </summary>
        public double Progress()
        {
            lock(m_mutex)
            {
                // The average of the two values; for example, no body (upload 100) and a download
                // at 40 gives 70.
                return (m_downloadPercent + m_uploadPercent) / 2.0;
            }
        }

        /// <summary>
        /// HTTPレスポンス
        /// </summary>
        RestResponse BuildRestResponse(System.Net.Http.HttpResponseMessage httpResponse, Data data)
        {
            var result = new RestResponse();

            // MediaType holds only the type, such as application/json, without parameters like
            // charset; it is null when there is no Content-Type header.
            var mimeType = httpResponse?.Content?.Headers?.ContentType?.MediaType;

            result.httpStatus = (int)httpResponse.StatusCode;
            result.contentType = mimeType;
            result.body = data;

            return result;
        }
    }
}
