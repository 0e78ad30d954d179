/*
 * Declares storage of job instance sync tasks. Each task is keyed by a Guid sync task id and may
 * also carry a nullable long platform task id. Status updates, resets and deletions can target
 * either id. Pending and failed tasks each have an Activate...ForProcessing method and a
 * Get...ForProcessing query. Active tasks are split by whether they failed before, either across
 * all tasks or for one job instance.
 */
using Cyriro.Mobile.Models.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
	/// <summary>
	/// Interface for storing and querying job instance sync task models
	/// </summary>
	public interface IJobInstanceSyncTaskRepository
	{
		Task Insert(JobInstanceSyncTask jobInstanceSyncTask);

		Task Delete(Guid syncTaskId);

		Task DeleteFromPlatformIdAsync(long platformId);

		Task UpdateSyncTaskStatusAsync(Guid syncTaskId, SyncTaskStatus syncTaskStatus);

		Task UpdateFailedSyncTaskStatusAsync(Guid syncTaskId);

		Task UpdateSyncTaskStatusFromPlatformIdAsync(long platformId, SyncTaskStatus syncTaskStatus);

		Task ResetSyncTaskStatusFromPlatformIdAsync(long platformId);

		Task ResetSyncTaskStatusFromSyncTaskIdAsync(Guid syncTaskId);

		Task<IList<JobInstanceSyncTask>> GetAllJobInstanceSyncTasksAsync();

		Task<bool> HasOutstandingSyncTasksAsync();

		Task<bool> HasOutstandingSyncTasksForJobInstanceIdAsync(Guid jobInstanceId);

		Task<bool> HasPendingSyncTasksAsync();

		Task<IList<JobInstanceSyncTask>> GetPendingSyncTasksWithNoPlatformTaskIdAsync();

		Task<bool> HasPendingSyncTasksForJobInstanceIdAsync(Guid jobInstanceId);

		Task<IEnumerable<Guid>> GetJobInstancesWithOutstandingSyncTasksAsync();

		Task<IList<JobInstanceSyncTask>> ActivatePendingSyncTasksForProcessingAsync();

		Task<IList<JobInstanceSyncTask>> GetPendingSyncTasksForProcessingAsync();

		Task<IList<JobInstanceSyncTask>> ActivateFailedSyncTasksForProcessingAsync();

		Task<IList<JobInstanceSyncTask>> GetFailedSyncTasksForProcessingAsync();

		Task<IList<JobInstanceSyncTask>> GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync();

		Task<IList<JobInstanceSyncTask>> GetActiveSyncTasksThatHavePreviouslyFailedAsync();

		/// <summary>
		/// The platform task id is nullable, so a task can exist without one, and
		/// GetPendingSyncTasksWithNoPlatformTaskIdAsync finds such pending tasks.
		/// </summary>
		Task UpdatePlatformTaskIdAsync(Guid syncTaskId, long? platformTaskId);

		Task<(Guid jobInstanceId, Guid syncTaskId)> GetJobInstanceIdAndSyncTaskIdFromPlatformIdAsync(long platformId);

		Task<IList<JobInstanceSyncTask>> GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync(Guid jobInstanceId);

		Task<IList<JobInstanceSyncTask>> GetActiveSyncTasksThatHavePreviouslyFailedAsync(Guid jobInstanceId);

		/// <summary>
		/// Returns an outstanding byte count as a long, for one job instance here or across all
		/// tasks in the next method.
		/// </summary>
		Task<long> GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(Guid jobInstanceId);

		Task<long> GetOutstandingSyncTasksFileSizeAsync();
	}
}
