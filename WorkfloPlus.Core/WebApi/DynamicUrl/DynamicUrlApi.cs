/*
 * Reads a choice-list result from an address known only at run time by handing it to the shared
 * web-read routine of BaseWebApi. The constructor only passes collaborators to the base, and the
 * one read method adds the dynamic-address flag before delegating, so this class keeps no state or
 * logic of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Http.Response;
using WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts;
using WorkfloPlus.Core.WebApi.WorkflowFiles;

namespace WorkfloPlus.Core.WebApi.DynamicUrl
{
    /// <summary>
    /// Fetches choice lists from a configurable address supplied at run time.
    /// </summary>
    public class DynamicUrlApi : BaseWebApi,
        IDynamicUrlApi
    {
        /// <summary>
        /// Each collaborator is forwarded unchanged to BaseWebApi in the order the base expects,
        /// and nothing is stored here.
        /// </summary>
        public DynamicUrlApi(
            IHttpRequestBuilder httpRequestBuilder,
            IHttpResponseMessageProcessor httpResponseMessageProcessor,
            IAuthenticatedApiRequestHandler authenticatedApiRequestHandler,
            IAppState appState, ILogger logger,
            IHttpResponseStreamMessageProcessor httpResponseStreamMessageProcessor,
            IEventMessenger eventMessenger)
            : base(httpRequestBuilder,
                httpResponseMessageProcessor,
                authenticatedApiRequestHandler,
                appState,
                logger,
                httpResponseStreamMessageProcessor,
                eventMessenger)
        {
        }

        /// <summary>
        /// No async state machine is added: the base call's task is returned as is, and the
        /// cancellation token passes straight through to it.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Task<GetApiResult<DynamicUrlResult>> GetDynamicUrlResultsAsync(string dynamicUrl,
            CancellationToken cancellationToken)
        {
            // The address is used as given, and the request needs the user's token.
            return ReadWebDataAsync<DynamicUrlResult>(cancellationToken, dynamicUrl, UseDynamicUrl: true);
        }
    }
}
