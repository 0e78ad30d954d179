/*
 * Declares web API calls to request an approval, poll its status and cancel it; each call takes a
 * cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.Services
{
    public interface IApprovalService
    {
        Task<GetApiResult<ApprovalResponse>> RequestApprovalAsync(ApprovalRequest approvalRequest, CancellationToken cancellationToken);

        Task<ApiResult> CancelApprovalRequestAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken);

        /// <summary>
        /// Both the status lookup and the cancellation need the job instance id together with the
        /// approval id.
        /// </summary>
        Task<GetApiResult<ApprovalResponse>> GetApprovalStatusAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken);
    }
}
