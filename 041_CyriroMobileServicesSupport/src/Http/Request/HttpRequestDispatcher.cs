using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Components.Http.Connection;

namespace Cyriro.Mobile.Services.Support.Http.Request
{
    /// <summary>
    /// Sends requests without authentication through the shared HttpConnection (one HttpClient,
    /// registered as a single instance). Connection failures surface as HttpConnectionException or
    /// WebException; non-success status codes are returned, not thrown.
    /// </summary>
    public class HttpRequestDispatcher : IHttpRequestDispatcher
    {
        private readonly IHttpConnection _httpConnection;

        public HttpRequestDispatcher(IHttpConnection httpConnection)
        {
            _httpConnection = httpConnection;
        }

        public Task<HttpResponseMessage> ExecuteRequestAsync(HttpRequestMessage httpRequestMessage,
            CancellationToken cancellationToken,
            HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseContentRead)
        {
            return _httpConnection.ExecuteRequestAsync(httpRequestMessage, cancellationToken, httpCompletionOption);
        }
    }
}
