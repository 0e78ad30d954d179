/*
 * Builds the download endpoint for one job and version and hands it to the base class in two ways.
 * DownloadFileAsync streams the file body to device storage, and GetDownloadUrlFromApiAsync asks
 * the same endpoint for only a URL. Both methods check their ids before building the path, so an
 * empty Guid is never put into a request.
 */
namespace WorkfloPlus.Core.WebApi.WorkflowFiles
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.Error;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Application.Support.Messenger;
    using Cyriro.Mobile.Services.Support.Http.Request;
    using Cyriro.Mobile.Services.Support.Http.Response;
    using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

    /// <inheritdoc/>
    public class WorkflowFilesApi : BaseWebApi, IWorkflowFilesApi
    {
        /// <summary>
        /// Format placeholders are jobId then versionId, for example
        /// "/workflows/v1/{job}/{version}/download".
        /// </summary>
        public const string ApiEndpointMyWorkflowFiles = "/workflows/v1/{0}/{1}/download";

        /// <summary>
        /// The constructor only forwards the dependencies, so the class holds no state and each
        /// call is independent.
        /// </summary>
        public WorkflowFilesApi(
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
        /// Streams the file to device storage through the base class and returns whether that
        /// succeeded.
        /// </summary>
        public async Task<GetApiResult<bool>> DownloadFileAsync(Guid jobId, Guid versionId, CancellationToken cancellationToken)
        {
            // Each empty id throws before any request is made, so no path is ever built from it.
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));

            // Each Guid is formatted in its default hyphenated form, with jobId filling the first
            // segment and versionId the second.
            var apiEndpoint = string.Format(ApiEndpointMyWorkflowFiles, jobId, versionId);

            // The ids are passed along with the path, so the base class gets the job and version
            // the download belongs to as well as its address.
            return await ReadWebFileAsync(cancellationToken, apiEndpoint, jobId, versionId);
        }

        public async Task<GetApiResult<string>> GetDownloadUrlFromApiAsync(Guid jobId, Guid versionId, CancellationToken cancellationToken)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));

            // Uses the same endpoint with Geturlonly=true, so the server returns a URL string
            // instead of the file body.
            var apiEndpoint = string.Format(ApiEndpointMyWorkflowFiles, jobId, versionId) + "?Geturlonly=true";
            // The reply is read as a string, and the same false flag is used as in the other data
            // reads.
            return await ReadWebDataAsync<string>(cancellationToken, apiEndpoint, false);
        }
    }
}
