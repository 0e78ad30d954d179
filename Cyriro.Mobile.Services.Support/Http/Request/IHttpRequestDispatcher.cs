/*
 * Sends a built request and returns the response, honouring a cancellation token; by default the
 * task completes only after the whole response body has been read.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriro.Mobile.Services.Support.Http.Request
{
    public interface IHttpRequestDispatcher
    {
        Task<HttpResponseMessage> ExecuteRequestAsync(HttpRequestMessage httpRequestMessage,
            CancellationToken cancellationToken,
            HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseContentRead);
    }
}
