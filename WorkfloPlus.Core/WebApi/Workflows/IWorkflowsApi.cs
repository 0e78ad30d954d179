using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core.WebApi.Workflows
{
	/// <summary>
	/// Workflows for the current user. The versioned call returns a single workflow.
	/// GetUsersForWorkflow lists the users a job can be assigned to, which feeds
	/// IJobsWebApi.AssignJob.
	/// </summary>
	public interface IWorkflowsApi
	{
		/// <summary>
		/// Gets all my workflows from the server
		/// </summary>
		/// <param name="cancellationToken">Get api request cancellation token</param>
		/// <returns>Get api result</returns>
		Task<GetApiResult<IEnumerable<MyWorkflow>>> GetMyWorkflowsAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Gets all my workflows from the server for a specific version
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="versionId"></param>
		/// <param name="cancellationToken">Get api request cancellation token</param>
		/// <returns>Get api result</returns>
		Task<GetApiResult<MyWorkflow>> GetMyWorkflowsForVersionAsync(Guid jobId, Guid versionId, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the users given job can be assigned to
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="cancellationToken">Get api request cancellation token</param>
		/// <returns>Get api result</returns>
		Task<GetApiResult<IList<User>>> GetUsersForWorkflow(Guid jobId, CancellationToken cancellationToken);
	}
}
