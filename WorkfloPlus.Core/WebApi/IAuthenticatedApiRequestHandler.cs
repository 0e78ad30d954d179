/*
 * Sends a prepared HttpRequestMessage as an authenticated call and returns the raw response.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.WebApi
{
    public interface IAuthenticatedApiRequestHandler
    {
        /// <summary>
        /// By default the whole response body is read before the task completes; pass
        /// ResponseHeadersRead to stream the body instead.
        /// </summary>
        Task<HttpResponseMessage> ExecuteAuthenticatedApiRequest(
            HttpRequestMessage httpRequestMessage,
            CancellationToken cancellationToken,
            HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseContentRead);
    }
}
