using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.WebApi.Jobs
{
	/// <summary>
	/// GetMyJobs and GetMySuggestedJobs return lists wrapped in GetApiResult. AssignJob returns
	/// only a status. A user id is a string while a job instance id is a Guid.
	/// </summary>
	public interface IJobsWebApi
	{
		/// <summary>
		/// Gets all my job instances from the server
		/// </summary>
		/// <param name="cancellationToken">Get api request cancellation token</param>
		/// <returns>Get api result</returns>
		Task<GetApiResult<IEnumerable<JobModel>>> GetMyJobs(CancellationToken cancellationToken);

		/// <summary>
		/// Gets all my job suggestions from the server
		/// </summary>
		/// <param name="cancellationToken">Get api request cancellation token</param>
		/// <returns>Get api result</returns>
		Task<GetApiResult<IEnumerable<JobSuggestionModel>>> GetMySuggestedJobs(
			CancellationToken cancellationToken);

		/// <summary>
		/// Assigns the specified job instance to the specified user
		/// </summary>
		/// <param name="jobInstanceId">Job instance id</param>
		/// <param name="userId">User id</param>
		/// <param name="cancellationToken">Get api request cancellation token</param>
		/// <returns>Get api result</returns>
		Task<ApiResult> AssignJob(Guid jobInstanceId, string userId, CancellationToken cancellationToken);
	}
}
