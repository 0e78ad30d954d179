/*
 * Each method passes its arguments and cancellation token unchanged to the approval service and
 * returns the service's task without awaiting it. Results, failures and cancellation therefore
 * come straight from the service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Passes approval requests, cancellations and status checks to the approval service.
    /// </summary>
    public class ApprovalController : IApprovalController
    {
        private readonly IApprovalService _approvalService;

        public ApprovalController(IApprovalService approvalService)
        {
            _approvalService = approvalService;
        }

        /// <summary>
        /// Because the task is returned without being awaited, an exception the service throws
        /// before producing a task reaches the caller at the call itself.
        /// </summary>
        public Task<GetApiResult<ApprovalResponse>> RequestApprovalAsync(ApprovalRequest approvalRequest, CancellationToken cancellationToken)
        {
            return _approvalService.RequestApprovalAsync(approvalRequest, cancellationToken);
        }

        public Task<ApiResult> CancelApprovalRequestAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken)
        {
            return _approvalService.CancelApprovalRequestAsync(jobInstanceId, approvalId, cancellationToken);
        }

        public Task<GetApiResult<ApprovalResponse>> GetApprovalStatusAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken)
        {
            return _approvalService.GetApprovalStatusAsync(jobInstanceId, approvalId, cancellationToken);
        }
    }
}
