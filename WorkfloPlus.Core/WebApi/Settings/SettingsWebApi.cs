/*
 * Reads the team settings from the server through the shared base web API logic and returns them
 * as a ServerSettingsModel wrapped in GetApiResult. The class keeps no state of its own, and
 * status and error handling are left to the base class.
 */
namespace WorkfloPlus.Core.WebApi.Settings
{
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Application.Support.Messenger;
    using Cyriro.Mobile.Services.Support.Http.Request;
    using Cyriro.Mobile.Services.Support.Http.Response;
    using WorkfloPlus.Core.WebApi.Settings.DataContracts;
    using WorkfloPlus.Core.WebApi.WorkflowFiles;

    /// <summary>
    /// Fetches the team settings that govern device behaviour.
    /// </summary>
    public class SettingsWebApi : BaseWebApi, ISettingsWebApi
    {
        private const string ApiEndpointSettingsModel = "/teamsettings/v1/";

        /// <summary>
        /// All seven dependencies are passed unchanged to BaseWebApi, which does the request
        /// building, sending and response parsing.
        /// </summary>
        public SettingsWebApi(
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

        /// <summary>
        /// The caller's token is passed straight through, so cancelling it ends the read, and the
        /// same false flag is used as in the other data reads.
        /// </summary>
        public async Task<GetApiResult<ServerSettingsModel>> GetSettingsFromServerAsync(CancellationToken cancellationToken)
        {
            // Settings come from the bare prefix "/teamsettings/v1/" with no further segment.
            return await ReadWebDataAsync<ServerSettingsModel>(cancellationToken, ApiEndpointSettingsModel, false);
        }
    }
}
