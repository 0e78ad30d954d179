/*
 * Forwards every approval call to one injected web API and returns the API's task without awaiting
 * it, so results, exceptions and cancellation reach the caller unchanged; the service keeps no
 * state of its own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Approval;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Passes approval requests, cancellations and status checks to the approval web API.
    /// </summary>
    public class ApprovalService : IApprovalService
    {
        private readonly IApprovalWebApi _approvalWebApi;

        public ApprovalService(IApprovalWebApi approvalWebApi)
        {
            _approvalWebApi = approvalWebApi;
        }

        public Task<GetApiResult<ApprovalResponse>> RequestApprovalAsync(ApprovalRequest approvalRequest, CancellationToken cancellationToken)
        {
            return _approvalWebApi.RequestApprovalAsync(approvalRequest, cancellationToken);
        }

        /// <summary>
        /// Cancellation is passed on to the API's CancelApprovalAsync with the same job instance
        /// id, approval id and token.
        /// </summary>
        public Task<ApiResult> CancelApprovalRequestAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken)
        {
            return _approvalWebApi.CancelApprovalAsync(jobInstanceId, approvalId, cancellationToken);
        }

        /// <summary>
        /// A status check needs both the job instance id and the approval id; neither is checked
        /// here before the call.
        /// </summary>
        public Task<GetApiResult<ApprovalResponse>> GetApprovalStatusAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken)
        {
            return _approvalWebApi.GetApprovalStatusAsync(jobInstanceId, approvalId, cancellationToken);
        }
    }
}
