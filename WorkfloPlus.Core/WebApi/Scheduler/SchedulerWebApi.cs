/*
 * Scheduler web client built on BaseWebApi: it hands all its dependencies to the base class and
 * fetches the signed-in user's scheduled jobs through the base read helper.
 */
namespace WorkfloPlus.Core.WebApi.Scheduler
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Application.Support.Messenger;
    using Cyriro.Mobile.Services.Support.Http.Request;
    using Cyriro.Mobile.Services.Support.Http.Response;
    using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;
    using WorkfloPlus.Core.WebApi.WorkflowFiles;

    public class SchedulerWebApi : BaseWebApi, ISchedulerWebApi
    {
        /// <summary>
        /// This is a composite format string, so callers must fill {0}, the job segment of the
        /// path, before sending; the task endpoint below also needs {1} in the task segment.
        /// </summary>
        public const string ApiEndpointUpdateScheduledJobStatus = "/scheduledjobs/v1/{0}/status";

        public const string ApiEndpointUpdateScheduledTaskStatus = "/scheduledjobs/v1/{0}/tasks/{1}/status";

        private const string ApiEndpointMyJobs = "/scheduledjobs/v1/my";

        public SchedulerWebApi(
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
        
        public Task<GetApiResult<IEnumerable<ScheduledJobModel>>> GetMyJobs(CancellationToken cancellationToken)
        {
            // The base helper's task is returned directly without awaiting, so its result and any
            // fault reach the caller unchanged.
            return ReadWebDataAsync<IEnumerable<ScheduledJobModel>>(cancellationToken, ApiEndpointMyJobs, false);
        }
    }
}
