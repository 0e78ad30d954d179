/*
 * Calls the jobs and suggestions endpoints of the web API through BaseWebApi, which builds the
 * requests, authenticates them and processes the responses. Each method only picks an endpoint
 * path and calls a read or post helper from the base class, passing the cancellation token
 * through. Results come back wrapped in the base class's ApiResult types, so callers check status
 * instead of catching HTTP errors here.
 */
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Http.Response;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.WorkflowFiles;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.WebApi.Jobs
{
    public class JobsWebApi : BaseWebApi, IJobsWebApi
    {
        /// <summary>
        /// The only public endpoint constant; the others are private to this class.
        /// </summary>
        public const string ApiEndpointCreateOrUpdateJob = "/jobs/v1/basicSync";
        private const string ApiEndpointMyJobs = "/jobs/v1/my";
        private const string ApiEndpointSuggestedJobs = "/suggestions/v1/nextworkflowsuggestions";
        /// <summary>
        /// {0} takes the job instance Guid in its default hyphenated form, and {1} takes the user
        /// id as given, e.g. "/jobs/v1/&lt;guid&gt;/assign/&lt;userId&gt;".
        /// </summary>
        private const string ApiEndpointAssignJob = "/jobs/v1/{0}/assign/{1}";

        public JobsWebApi(IHttpRequestBuilder httpRequestBuilder,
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
        {
        }

        public Task<GetApiResult<IEnumerable<JobModel>>> GetMyJobs(CancellationToken cancellationToken)
        {
            return ReadWebDataAsync<IEnumerable<JobModel>>(cancellationToken, ApiEndpointMyJobs, false);
        }

        /// <inheritdoc />
        public Task<ApiResult> AssignJob(Guid jobInstanceId, string userId, CancellationToken cancellationToken)
        {
            string endpoint = string.Format(ApiEndpointAssignJob, jobInstanceId, userId);
            // Posts with no body; both ids travel only in the path.
            return PostWebDataAsync(cancellationToken, endpoint, null);
        }

        /// <summary>
        /// Calls the Api to retrieve the workflows suggested to be started
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<GetApiResult<IEnumerable<JobSuggestionModel>>> GetMySuggestedJobs(CancellationToken cancellationToken)
        {
            // Returns the same kind of wrapped result as GetMyJobs, but with suggestion models in
            // place of jobs.
            return ReadWebDataAsync<IEnumerable<JobSuggestionModel>>(cancellationToken, ApiEndpointSuggestedJobs, false);
        }
    }
}
