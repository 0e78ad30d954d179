/*
 * Derives from WorkflowFilesApi and overrides nothing, so file downloads and URL lookups go to the
 * same endpoints with the same id checks as the real API.
 */
namespace WorkfloPlus.Core.WebApi.WorkflowFiles
{
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Application.Support.Messenger;
    using Cyriro.Mobile.Services.Support.Http.Request;
    using Cyriro.Mobile.Services.Support.Http.Response;

    /// <summary>
    /// Adds nothing to the base class, so every call goes through the shared web API logic.
    /// </summary>
    public class StubWorkflowFilesApi : WorkflowFilesApi, IWorkflowFilesApi
    {
        /// <summary>
        /// Takes exactly the same seven dependencies as WorkflowFilesApi and hands them all to it.
        /// </summary>
        public StubWorkflowFilesApi(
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
    }
}
