using System;
using System.Net.Http;

namespace Lib
{
    /// <summary>
    /// An HTTP request whose headers are set by name: Content-* headers go to the content, and
    /// setting a header replaces its earlier value.
    /// </summary>
    public class HttpRequestMessage
    {
        public HttpRequestMessage(string method, string url)
        {
            Message = new System.Net.Http.HttpRequestMessage(new HttpMethod(method), url);
        }

        public System.Net.Http.HttpRequestMessage Message { get; }

        public HttpContent Content
        {
            get { return Message.Content; }
            set { Message.Content = value; }
        }

        /// <summary>
        /// The bytes as they are, with no Content-Type.
        /// </summary>
        public static HttpContent ToHttpContent(Data data)
        {
            return new ByteArrayContent(data.Bytes);
        }

        public void AddHeader(string name, string value)
        {
            TryAddHeaderWithoutValidation(name, value);
        }

        public bool TryAddHeaderWithoutValidation(string name, string value)
        {
            if (name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
                if (Content == null) {
                    Content = new ByteArrayContent(new byte[0]);
                }
                Content.Headers.Remove(name);
                return Content.Headers.TryAddWithoutValidation(name, value);
            }
            Message.Headers.Remove(name);
            return Message.Headers.TryAddWithoutValidation(name, value);
        }
    }
}
