/*
 * Fetches the generated report for one job instance as a stream, using the base class's stream
 * read helper with authentication and response handling.
 */
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Http.Response;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.WorkflowFiles;

namespace WorkfloPlus.Core.WebApi.Report
{
    public class ReportApi : BaseWebApi, IReportWebApi
    {
        /// <summary>
        /// The trailing slash lets the job instance id be appended directly.
        /// </summary>
        private const string ApiEndpointReport = "/reports/v1/generate/";

        public ReportApi(IHttpRequestBuilder httpRequestBuilder,
            IHttpResponseMessageProcessor httpResponseMessageProcessor,
            IAuthenticatedApiRequestHandler authenticatedApiRequestHandler,
            IAppState appState,
            ILogger logger,
            IHttpResponseStreamMessageProcessor httpResponseStreamMessageProcessor,
            IEventMessenger eventMessenger) : base(httpRequestBuilder,
                httpResponseMessageProcessor,
                authenticatedApiRequestHandler,
                appState,
                logger,
                httpResponseStreamMessageProcessor,
                eventMessenger)
        { }

        public async Task<GetApiResult<Stream>> GetReportAsync(Guid jobInstanceId, CancellationToken cancellationToken)
        {
            // Builds a path such as "/reports/v1/generate/<guid>" from the default Guid format,
            // and forwards the cancellation token.
            return await ReadWebStreamAsync(cancellationToken, $"{ApiEndpointReport}{jobInstanceId}");
        }
    }
}
