using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lib
{
    /// <summary>
    /// Sends Lib.HttpRequestMessage through System.Net.Http. Redirects are not followed, so a
    /// 3xx reply reaches the caller.
    /// </summary>
    public class HttpClient : IDisposable
    {
        readonly System.Net.Http.HttpClient m_client = new System.Net.Http.HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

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
