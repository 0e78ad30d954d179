/*
 * Server calls for approvals: send a request, then cancel it or read its status using the job
 * instance id and the approval id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.WebApi.Approval
{
	public interface IApprovalWebApi
	{
		Task<GetApiResult<ApprovalResponse>> RequestApprovalAsync(ApprovalRequest approvalRequest, CancellationToken cancellationToken);
		/// <summary>
		/// Returns a plain ApiResult with no response body.
		/// </summary>
		Task<ApiResult> CancelApprovalAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken);
		Task<GetApiResult<ApprovalResponse>> GetApprovalStatusAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken);
	}
}
