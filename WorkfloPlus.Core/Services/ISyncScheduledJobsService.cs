using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;

namespace WorkfloPlus.Core.Services
{
	/// <summary>
	/// Scheduled jobs sync down as a list. Status changes go up through queued tasks.
	/// ScheduledTaskUpdated is keyed by a job instance Guid, whereas ScheduledJobUpdated is keyed
	/// by the scheduled job's string id, so the two ids are not interchangeable.
	/// </summary>
	public interface ISyncScheduledJobsService
	{
		/// <summary>
		/// Sync the scheduled jobs with the server.
		/// </summary>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>Web api result of scheduled job models.</returns>
		Task<GetApiResult<IEnumerable<ScheduledJobModel>>> SyncScheduledJobsAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Enqueue a task to update the scheduled task status on the server
		/// </summary>
		/// <param name="jobInstanceId">Job instance id</param>
		/// <returns></returns>
		Task ScheduledTaskUpdated(Guid jobInstanceId);

		/// <summary>
		/// Enqueue a task to update the scheduled job status on the server
		/// </summary>
		/// <param name="scheduledJobId">Scheduled job id</param>
		/// <returns></returns>
		Task ScheduledJobUpdated(string scheduledJobId);

		/// <summary>
		/// Check if there are any remaining scheduled jobs upload sync tasks and re-queue the sync queue if there are any remaining
		/// </summary>
		Task RequeueUploadSyncSyncQueueServiceIfHasOutstandingSyncTasksAsync();

		/// <summary>
		/// Check if there are outstanding sync tasks
		/// </summary>
		/// <returns></returns>
		Task<bool> HasOutstandingSyncTasksAsync();
	}
}
