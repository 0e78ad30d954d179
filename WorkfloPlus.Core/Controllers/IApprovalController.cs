using System;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Interface for managing approvals for procedures
	/// </summary>
	public interface IApprovalController
	{
		/// <summary>
		/// Submits an approval request to the server for a specific job instance
		/// </summary>
		Task<GetApiResult<ApprovalResponse>> RequestApprovalAsync(ApprovalRequest approvalRequest, CancellationToken cancellationToken);

		/// <summary>
		/// Cancels a pending approval for a job instance
		/// </summary>
		Task<ApiResult> CancelApprovalRequestAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken);

		/// <summary>
		/// Returns the <see cref="ApprovalResponse"/> for a particular approval request
		/// </summary>
		Task<GetApiResult<ApprovalResponse>> GetApprovalStatusAsync(Guid jobInstanceId, Guid approvalId, CancellationToken cancellationToken);
	}
}
