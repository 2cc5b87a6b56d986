using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lib
{
    /// <summary>
    /// Sends Lib.HttpRequestMessage through System.Net.Http. Redirects are not followed, so a
    /// 3xx reply reaches the caller. A request has no time limit of its own (System.Net.Http's
    /// 100 seconds would end a slow upload as if cancelled): it runs until it ends or its caller
    /// cancels it.
    /// </summary>
    public class HttpClient : IDisposable
    {
        readonly System.Net.Http.HttpClient m_client = new System.Net.Http.HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = Timeout.InfiniteTimeSpan };

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken)
        {
            return m_client.SendAsync(request.Message, completionOption, cancellationToken);
        }

        public void Dispose()
        {
            m_client.Dispose();
        }
    }
}
