using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Components.Http.Connection;

namespace Cyriro.Mobile.Services.Support.Http.Request
{
    /// <summary>
    /// Sends requests without authentication through the shared HttpConnection (one HttpClient,
    /// registered as a single instance). Connection failures surface as HttpConnectionException or
    /// WebException; non-success status codes are returned, not thrown. The connection sends (and
    /// disposes) a copy, so the caller's message can be sent again, e.g. retried after a 401.
    /// </summary>
    public class HttpRequestDispatcher : IHttpRequestDispatcher
    {
        private readonly IHttpConnection _httpConnection;

        public HttpRequestDispatcher(IHttpConnection httpConnection)
        {
            _httpConnection = httpConnection;
        }

        public async Task<HttpResponseMessage> ExecuteRequestAsync(HttpRequestMessage httpRequestMessage,
            CancellationToken cancellationToken,
            HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseContentRead)
        {
            var copy = httpRequestMessage == null ? null : await CopyAsync(httpRequestMessage);
            return await _httpConnection.ExecuteRequestAsync(copy, cancellationToken, httpCompletionOption);
        }

        private static async Task<HttpRequestMessage> CopyAsync(HttpRequestMessage request)
        {
            var copy = new HttpRequestMessage(request.Method, request.RequestUri) { Version = request.Version };
            foreach (var header in request.Headers)
            {
                copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            if (request.Content != null)
            {
                // Buffered, so the caller's content can be read again for the next copy.
                copy.Content = new ByteArrayContent(await request.Content.ReadAsByteArrayAsync());
                foreach (var header in request.Content.Headers)
                {
                    copy.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            return copy;
        }
    }
}
