using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;

namespace WorkfloPlus.Core.WebApi.Scheduler
{
	/// <summary>
	/// Returns the caller's own scheduled jobs.
	/// </summary>
	public interface ISchedulerWebApi
	{
		/// <summary>
		/// Sync the latest personal scheduled jobs schedule from the server
		/// </summary>
		/// <param name="cancellationToken">Cancellation token for the api request.</param>
		/// <returns>Plan period jobs syncd down from the server.</returns>
		Task<GetApiResult<IEnumerable<ScheduledJobModel>>> GetMyJobs(CancellationToken cancellationToken);
	}
}
