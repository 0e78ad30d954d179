/*
 * Builds job-instance approval URLs from the two format constants and passes them to BaseWebApi's
 * post, delete and read helpers, returning their result wrappers unchanged. Every argument is
 * checked before any request is built, so invalid ids throw instead of producing a failed result.
 * Cancel and status reads take Guids; a request takes its job id as a string from the request
 * body.
 */
namespace WorkfloPlus.Core.WebApi.Approval
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Application.Support.Messenger;
    using Cyriro.Mobile.Services.Support.Http.Request;
    using Cyriro.Mobile.Services.Support.Http.Response;
    using WorkfloPlus.Core.WebApi.Jobs.DataContracts;
    using WorkfloPlus.Core.WebApi.WorkflowFiles;
    using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

    /// <summary>
    /// Requests, reads and cancels the approvals of a job instance. ApprovalRequest.JobId is the
    /// job instance id.
    /// </summary>
    public class ApprovalWebApi : BaseWebApi, IApprovalWebApi
    {
        /// <summary>
        /// Format placeholder {0} is the job instance id.
        /// </summary>
        public const string ApiEndpointApprovals = "/jobs/v1/{0}/approvals";

        /// <summary>
        /// Format placeholders are the job instance id, then the approval id.
        /// </summary>
        public const string ApiEndpointApproval = "/jobs/v1/{0}/approvals/{1}";

        public ApprovalWebApi(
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

        public Task<GetApiResult<ApprovalResponse>> RequestApprovalAsync(ApprovalRequest approvalRequest, CancellationToken cancellationToken)
        {
            Exception.Throw.IfNull(approvalRequest, nameof(approvalRequest));
            // JobId is a string here, so it gets the null-or-empty check, while the Guid ids are
            // checked in ApprovalEndpoint.
            Exception.Throw.IfNullOrEmpty(approvalRequest.JobId, nameof(approvalRequest.JobId));

            // JobId is inserted as given, with no escaping; for example, "abc" gives
            // /jobs/v1/abc/approvals.
            var apiEndpoint = string.Format(ApiEndpointApprovals, approvalRequest.JobId);
            // The whole request object is sent as the post body.
            return PostWebDataAsync<ApprovalResponse>(cancellationToken, apiEndpoint, approvalRequest);
        }

        public Task<ApiResult> CancelApprovalAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken)
        {
            return DeleteWebDataAsync(cancellationToken, ApprovalEndpoint(jobInstanceId, approvalId));
        }

        public Task<GetApiResult<ApprovalResponse>> GetApprovalStatusAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken)
        {
            return ReadWebDataAsync<ApprovalResponse>(cancellationToken, ApprovalEndpoint(jobInstanceId, approvalId), false);
        }

        private static string ApprovalEndpoint(Guid jobInstanceId, Guid approvalId)
        {
            // Both ids are checked before formatting, so cancel and status reads throw on an empty
            // Guid before any request is built.
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));
            Exception.Throw.IfNullOrEmptyGuid(approvalId, nameof(approvalId));

            // Guids format in their default hyphenated 36-character form, giving
            // /jobs/v1/{jobInstanceId}/approvals/{approvalId}.
            return string.Format(ApiEndpointApproval, jobInstanceId, approvalId);
        }
    }
}
