/*
 * Live IWorkflowsApi that builds endpoint paths under /workflows/v1/ and reads each one through
 * BaseWebApi's ReadWebDataAsync. Every call passes the same false flag to the helper, and the
 * result and status come back as the helper produced them. The constructor only forwards its
 * dependencies to the base class.
 */
namespace WorkfloPlus.Core.WebApi.Workflows
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Application.Support.Messenger;
    using Cyriro.Mobile.Services.Support.Http.Request;
    using Cyriro.Mobile.Services.Support.Http.Response;
    using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
    using WorkfloPlus.Core.WebApi.WorkflowFiles;

    public class WorkflowsApi : BaseWebApi, IWorkflowsApi
    {
        /// <summary>
        /// The trailing slash lets each method append the next segment directly.
        /// </summary>
        private const string ApiEndpointMyWorkflowsModel = "/workflows/v1/";

        public WorkflowsApi(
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

        public async Task<GetApiResult<IEnumerable<MyWorkflow>>> GetMyWorkflowsAsync(CancellationToken cancellationToken)
        {
            // This gives "/workflows/v1/my".
            var apiEndpoint = $"{ApiEndpointMyWorkflowsModel}my";

            return await ReadWebDataAsync<IEnumerable<MyWorkflow>>(cancellationToken, apiEndpoint, false);
        }

        public async Task<GetApiResult<MyWorkflow>> GetMyWorkflowsForVersionAsync(Guid jobId, Guid versionId, CancellationToken cancellationToken)
        {
            // Each Guid uses its default text form, giving "/workflows/v1/{jobId}/{versionId}"
            // with both ids as hyphenated hex.
            var apiEndpoint = $"{ApiEndpointMyWorkflowsModel}{jobId}/{versionId}";
            return await ReadWebDataAsync<MyWorkflow>(cancellationToken, apiEndpoint, false);
        }

        /// <summary>
        /// All users of a certain workflow.
        /// </summary>
        /// <param name="jobId">The workflow</param>
        /// <returns>a list of all the users of the workflow</returns>
        public async Task<GetApiResult<IList<WorkfloPlus.Core.WebApi.Workflows.DataContracts.User>>> GetUsersForWorkflow(Guid jobId, CancellationToken cancellationToken)
        {
            // String concatenation formats the Guid the same way, giving
            // "/workflows/v1/{jobId}/users/all".
            var apiEndpoint = ApiEndpointMyWorkflowsModel + jobId + "/users/all";
            return await this.ReadWebDataAsync<IList<User>>(
                                       cancellationToken,
                                       apiEndpoint,
                                       false);
        }
    }
}
