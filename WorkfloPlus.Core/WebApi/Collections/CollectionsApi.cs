/*
 * Makes one authenticated read of the collections endpoint through BaseWebApi's ReadWebDataAsync
 * and returns its result wrapper unchanged. It holds no state beyond what the base class keeps. No
 * query or paging parameters are added, so every call requests the same fixed path and leaves
 * status and error handling to the base helper.
 */
namespace WorkfloPlus.Core.WebApi.Collections
{
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Application.Support.Messenger;
    using Cyriro.Mobile.Services.Support.Http.Request;
    using Cyriro.Mobile.Services.Support.Http.Response;
    using WorkfloPlus.Core.WebApi.Collections.DataContracts;
    using WorkfloPlus.Core.WebApi.WorkflowFiles;

    /// <summary>
    /// Reads the team's collections; their CSV data is fetched separately from each CsvDownloadUrl.
    /// </summary>
    public class CollectionsApi : BaseWebApi, ICollectionsApi
    {
        private const string ApiEndpointCollections = "/collections/v1/";

        public CollectionsApi(
            IHttpRequestBuilder httpRequestBuilder,
            IHttpResponseMessageProcessor httpResponseMessageProcessor,
            IAuthenticatedApiRequestHandler authenticatedApiRequestHandler,
            IAppState appState,
            ILogger logger,
            IHttpResponseStreamMessageProcessor httpResponseStreamMessageProcessor,
            IEventMessenger eventMessenger)
            : base(httpRequestBuilder, httpResponseMessageProcessor, authenticatedApiRequestHandler, appState, logger, httpResponseStreamMessageProcessor, eventMessenger)
        {
        }

        public Task<GetApiResult<CollectionResponseModel>> GetCollectionsFromServerAsync(CancellationToken cancellationToken)
        {
            // The false argument is passed the same way as in the approval status read, and the
            // cancellation token goes straight through.
            return ReadWebDataAsync<CollectionResponseModel>(cancellationToken, ApiEndpointCollections, false);
        }
    }
}
