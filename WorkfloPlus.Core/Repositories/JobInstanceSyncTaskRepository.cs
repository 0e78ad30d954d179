using AutoMapper;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Sync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkfloPlus.Core.Repositories.TableModels;

namespace WorkfloPlus.Core.Repositories
{
	/// <seealso cref="WorkfloPlus.Core.Repositories.IJobInstanceSyncTaskRepository" />
	public class JobInstanceSyncTaskRepository : IJobInstanceSyncTaskRepository
	{

		private readonly IDataStoreAsync _dataStoreAsync;
		private readonly IMapper _mapper;

		/// <summary>
		/// Upload size is estimated, not measured: every sync task counts as this many bytes, so 4
		/// outstanding tasks report 100000 bytes.
		/// </summary>
		private readonly long GenericJobDataFileSizeInBytes = 25000;

		/// <summary>
		/// Initializes a new instance of the <see cref="JobInstanceSyncTaskRepository"/> class.
		/// </summary>
		/// <param name="dataStoreAsync">The data store asynchronous.</param>
		/// <param name="mapper">The mapper.</param>
		public JobInstanceSyncTaskRepository(IDataStoreAsync dataStoreAsync, IMapper mapper)
		{
			_dataStoreAsync = dataStoreAsync;
			_mapper = mapper;
		}

		/// <summary>
		/// Inserts a JobInstanceSyncTask.
		/// </summary>
		/// <param name="jobInstanceSyncTask">The job instance synchronous task.</param>
		/// <returns></returns>
		public async Task Insert(JobInstanceSyncTask jobInstanceSyncTask)
		{
			var jobInstanceSyncTaskTableMapping = _mapper.Map<JobInstanceSyncTaskTableModel>(jobInstanceSyncTask);
			await _dataStoreAsync.InsertAsync(jobInstanceSyncTaskTableMapping);
		}

		/// <summary>
		/// Deletes a record from the JobInstanceSyncTask table based on the sync task identifier.
		/// </summary>
		/// <param name="syncTaskId">The synchronous task identifier.</param>
		/// <returns></returns>
		public async Task Delete(Guid syncTaskId)
		{
			// The row is not checked for null here, unlike the update methods below, so the
			// outcome for an unknown id depends on how the data store's DeleteAsync treats null.
			var jobInstanceSyncTask = await _dataStoreAsync.FindAsync<JobInstanceSyncTaskTableModel>(syncTaskId);
			await _dataStoreAsync.DeleteAsync(jobInstanceSyncTask);
		}

		/// <summary>
		/// Updates the synchronous task status asynchronous.
		/// </summary>
		/// <param name="syncTaskId">The synchronous task identifier.</param>
		/// <param name="syncTaskStatus">The synchronous task status.</param>
		/// <returns></returns>
		public async Task UpdateSyncTaskStatusAsync(Guid syncTaskId, SyncTaskStatus syncTaskStatus)
		{
			var jobInstanceSyncTask = await _dataStoreAsync.FindAsync<JobInstanceSyncTaskTableModel>(syncTaskId);
			if (jobInstanceSyncTask != null)
			{
				jobInstanceSyncTask.Status = syncTaskStatus;
				await _dataStoreAsync.UpdateAsync(jobInstanceSyncTask);
			}
		}

		/// <summary>
		/// Updates the failed synchronous task status asynchronous.
		/// Uses the sync operation unique identifier to identify sync task to update.
		/// </summary>
		/// <param name="syncTaskId">The synchronous task identifier.</param>
		/// <returns></returns>
		public async Task UpdateFailedSyncTaskStatusAsync(Guid syncTaskId)
		{
			var jobInstanceSyncTask = await _dataStoreAsync.FindAsync<JobInstanceSyncTaskTableModel>(syncTaskId);
			if (jobInstanceSyncTask != null)
			{
				// A failed task goes straight back to Active rather than Error, and the raised
				// RetryCount is what moves it from the "not previously failed" queries into the
				// "previously failed" ones.
				jobInstanceSyncTask.Status = SyncTaskStatus.Active;
				jobInstanceSyncTask.RetryCount++;
				await _dataStoreAsync.UpdateAsync(jobInstanceSyncTask);
			}
		}

		/// <summary>
		/// Gets all job instance synchronous task asynchronous.
		/// </summary>
		/// <returns></returns>
		public async Task<IList<JobInstanceSyncTask>> GetAllJobInstanceSyncTasksAsync()
		{
			var jobInstanceSyncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>();
			return jobInstanceSyncTasks
				.Select(result => _mapper.Map<JobInstanceSyncTask>(result))
				.ToList();
		}

		/// <summary>
		/// Determines whether [has outstanding synchronous tasks asynchronous].
		/// </summary>
		/// <returns></returns>
		public async Task<bool> HasOutstandingSyncTasksAsync()
		{
			// Any row at all counts as outstanding, whatever its status, because tasks stay in the
			// table until they are deleted.
			return await _dataStoreAsync.AnyAsync<JobInstanceSyncTaskTableModel>();
		}

		/// <summary>
		/// Determines whether [has outstanding synchronous tasks asynchronous] [the specified job instance identifier].
		/// </summary>
		/// <param name="jobInstanceId">The job instance identifier.</param>
		/// <returns></returns>
		public async Task<bool> HasOutstandingSyncTasksForJobInstanceIdAsync(Guid jobInstanceId)
		{
			return await _dataStoreAsync.AnyAsync<JobInstanceSyncTaskTableModel>(s => s.JobInstanceId == jobInstanceId);
		}

		/// <summary>
		/// Determines whether [has pending synchronous tasks asynchronous].
		/// </summary>
		/// <returns></returns>
		public async Task<bool> HasPendingSyncTasksAsync()
		{
			return await _dataStoreAsync.AnyAsync<JobInstanceSyncTaskTableModel>(s => s.Status == SyncTaskStatus.Pending);
		}

		/// <summary>
		/// Gets the pending synchronous tasks with no PlatformTaskId.
		/// Task not yet sent to the platform.
		/// </summary>
		public async Task<IList<JobInstanceSyncTask>> GetPendingSyncTasksWithNoPlatformTaskIdAsync()
		{
			// Pending with no PlatformTaskId means the task has never been handed to the platform,
			// which is the same filter used by GetPendingSyncTasksForProcessingAsync.
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(s =>
					s.Status == SyncTaskStatus.Pending
					&& s.PlatformTaskId == null
				);

			return _mapper.Map<IList<JobInstanceSyncTask>>(syncTasks);
		}

		/// <summary>
		/// Determines whether [has pending synchronous tasks asynchronous].
		/// </summary>
		/// <param name="jobInstanceId">The job instance identifier.</param>
		/// <returns></returns>
		public async Task<bool> HasPendingSyncTasksForJobInstanceIdAsync(Guid jobInstanceId)
		{
			return await _dataStoreAsync.AnyAsync<JobInstanceSyncTaskTableModel>(s => s.JobInstanceId == jobInstanceId && s.Status == SyncTaskStatus.Pending);
		}

		/// <summary>
		/// Gets the job instances with outstanding synchronous tasks.
		/// </summary>
		public async Task<IEnumerable<Guid>> GetJobInstancesWithOutstandingSyncTasksAsync()
		{
			var jobInstanceSyncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>();

			// Distinct keeps one entry per job instance even when that job has several queued
			// tasks; an empty table yields an empty sequence.
			return jobInstanceSyncTasks
						  .Select(i => i.JobInstanceId)
						  .Distinct();
		}

		/// <summary>
		/// Flags the pending synchronous tasks as active, and returns the sync tasks, ready for processing.
		/// </summary>
		/// <returns></returns>
		public async Task<IList<JobInstanceSyncTask>> ActivatePendingSyncTasksForProcessingAsync()
		{
			// Tasks that are already Active are picked up again as well as Pending ones, so tasks
			// left Active by an interrupted run are returned for processing once more.
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Pending || x.Status == SyncTaskStatus.Active);

			// The write is skipped when nothing matches, and an empty list is still mapped and
			// returned.
			if (syncTasks.Count > 0)
			{
				foreach (var syncTask in syncTasks)
				{
					syncTask.Status = SyncTaskStatus.Active;
				}

				// Statuses are changed in memory first and then written together in one
				// UpdateAllAsync call.
				await _dataStoreAsync.UpdateAllAsync(syncTasks);
			}

			return _mapper.Map<IList<JobInstanceSyncTask>>(syncTasks);
		}

		/// <summary>
		/// Returns all pending sync tasks ready for processing.
		/// </summary>
		/// <returns></returns>
		public async Task<IList<JobInstanceSyncTask>> GetPendingSyncTasksForProcessingAsync()
		{
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Pending && x.PlatformTaskId == null);

			return _mapper.Map<IList<JobInstanceSyncTask>>(syncTasks);
		}

		/// <summary>
		/// Flags the failed synchronous tasks as active, and returns the sync tasks, ready for processing.
		/// </summary>
		/// <returns></returns>
		public async Task<IList<JobInstanceSyncTask>> ActivateFailedSyncTasksForProcessingAsync()
		{
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Error);

			if (syncTasks.Count > 0)
			{
				foreach (var syncTask in syncTasks)
				{
					syncTask.Status = SyncTaskStatus.Active;
					// Each retry raises RetryCount, which keeps the task out of the "not
					// previously failed" results from now on.
					syncTask.RetryCount++;
				}

				await _dataStoreAsync.UpdateAllAsync(syncTasks);
			}

			return _mapper.Map<IList<JobInstanceSyncTask>>(syncTasks);

		}

		/// <summary>
		/// Returns all failed sync tasks ready for processing.
		/// </summary>
		/// <returns></returns>
		public async Task<IList<JobInstanceSyncTask>> GetFailedSyncTasksForProcessingAsync()
		{
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Error);

			return _mapper.Map<IList<JobInstanceSyncTask>>(syncTasks);
		}


		/// <summary>
		/// Returns all active tasks ready for processing which have
		/// not previously failed processing/validation.
		/// </summary>
		/// <returns></returns>
		public async Task<IList<JobInstanceSyncTask>> GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync()
		{
			// A Pending task that already has a PlatformTaskId has been sent to the platform, so
			// it is treated like an Active first attempt. Any task with RetryCount above zero is
			// left out.
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(x => (x.Status == SyncTaskStatus.Active && x.RetryCount == 0) ||
																								(x.Status == SyncTaskStatus.Pending && x.PlatformTaskId != null && x.RetryCount == 0));

			return _mapper.Map<IList<JobInstanceSyncTask>>(syncTasks);
		}

		/// <summary>
		/// Returns all active tasks ready for processing which have
		/// previously failed processing/validation.
		/// </summary>
		/// <returns></returns>
		public async Task<IList<JobInstanceSyncTask>> GetActiveSyncTasksThatHavePreviouslyFailedAsync()
		{
			// This is the exact complement of the Active half of the query above for RetryCount;
			// Pending tasks never appear here.
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Active && x.RetryCount > 0);

			return _mapper.Map<IList<JobInstanceSyncTask>>(syncTasks);
		}

		/// <summary>
		/// Updates the PlatformTaskId.
		/// </summary>
		/// <param name="syncTaskId">The synchronous task identifier.</param>
		/// <param name="platformTaskId">The platform task identifier - this is the id generated by the platform</param>
		/// <returns></returns>
		public async Task UpdatePlatformTaskIdAsync(Guid syncTaskId, long? platformTaskId)
		{
			var jobInstanceSyncTask = await _dataStoreAsync.FindAsync<JobInstanceSyncTaskTableModel>(syncTaskId);
			if (jobInstanceSyncTask != null)
			{
				jobInstanceSyncTask.PlatformTaskId = platformTaskId;
				await _dataStoreAsync.UpdateAsync(jobInstanceSyncTask);
			}
		}

		/// <summary>
		/// Updates the synchronous task status from PlatformTaskId.
		/// </summary>
		/// <param name="platformId">The platform identifier.</param>
		/// <param name="syncTaskStatus">The synchronous task status.</param>
		/// <returns></returns>
		public async Task UpdateSyncTaskStatusFromPlatformIdAsync(long platformId, SyncTaskStatus syncTaskStatus)
		{
			// Only the first task with this PlatformTaskId is updated, and an unknown id is
			// quietly ignored.
			var jobInstanceSyncTask = await _dataStoreAsync.FindAsync<JobInstanceSyncTaskTableModel>(tm => tm.PlatformTaskId == platformId);
			if (jobInstanceSyncTask != null)
			{
				jobInstanceSyncTask.Status = syncTaskStatus;
				await _dataStoreAsync.UpdateAsync(jobInstanceSyncTask);
			}
		}

		/// <summary>
		/// Resets a Sync Task back to the pending status using the PlatformTaskId.
		/// </summary>
		/// <param name="platformId">The platform identifier.</param>
		/// <returns></returns>
		public async Task ResetSyncTaskStatusFromPlatformIdAsync(long platformId)
		{
			var jobInstanceSyncTask = await _dataStoreAsync.FindAsync<JobInstanceSyncTaskTableModel>(tm => tm.PlatformTaskId == platformId);

			if (jobInstanceSyncTask != null)
			{
				jobInstanceSyncTask.Status = SyncTaskStatus.Pending;
				// The PlatformTaskId is cleared so the task counts as never sent again and is
				// picked up by the "no PlatformTaskId" pending queries.
				jobInstanceSyncTask.PlatformTaskId = null;
				await _dataStoreAsync.UpdateAsync(jobInstanceSyncTask);
			}
		}

		/// <summary>
		/// Resets the synchronous task status from synchronous task identifier.
		/// Required for sync tasks that have been started but not completed.
		/// Returns the sync task back to the pending status.
		/// </summary>
		/// <param name="syncTaskId">The synchronous task identifier.</param>
		/// <returns></returns>
		public async Task ResetSyncTaskStatusFromSyncTaskIdAsync(Guid syncTaskId)
		{
			var jobInstanceSyncTask = await _dataStoreAsync.FindAsync<JobInstanceSyncTaskTableModel>(syncTaskId);

			if (jobInstanceSyncTask != null)
			{
				jobInstanceSyncTask.Status = SyncTaskStatus.Pending;
				// This does the same reset as ResetSyncTaskStatusFromPlatformIdAsync but looks the
				// task up by its local key, for tasks that may not have a PlatformTaskId yet.
				jobInstanceSyncTask.PlatformTaskId = null;
				await _dataStoreAsync.UpdateAsync(jobInstanceSyncTask);
			}
		}

		/// <summary>
		/// Deletes a Sync Task from the database using t he PlatformTaskId.
		/// </summary>
		/// <param name="platformId">The platform identifier.</param>
		/// <returns></returns>
		public async Task DeleteFromPlatformIdAsync(long platformId)
		{
			var jobInstanceSyncTask = await _dataStoreAsync.FindAsync<JobInstanceSyncTaskTableModel>(tm => tm.PlatformTaskId == platformId);

			if (jobInstanceSyncTask != null)
			{
				await _dataStoreAsync.DeleteAsync(jobInstanceSyncTask);
			}
		}

		/// <summary>
		/// Returns the Job Instance Id from the Platform Task Id.
		/// </summary>
		/// <param name="platformId">The platform identifier.</param>
		/// <returns></returns>
		public async Task<(Guid jobInstanceId, Guid syncTaskId)> GetJobInstanceIdAndSyncTaskIdFromPlatformIdAsync(long platformId)
		{
			var jobInstanceSyncTask = await _dataStoreAsync.FindAsync<JobInstanceSyncTaskTableModel>(tm => tm.PlatformTaskId == platformId);

			if (jobInstanceSyncTask != null)
			{
				return (jobInstanceSyncTask.JobInstanceId, jobInstanceSyncTask.SyncTaskId);
			}
			// When no task has this PlatformTaskId, a pair of empty Guids is returned instead of
			// an exception, so callers must check for Guid.Empty.
			return (Guid.Empty, Guid.Empty);
		}

		/// <summary>
		/// Returns the Active Job Instance Sync Tasks that have not previously failed, it will
		/// only return the task for the specific JobInstance. 
		/// Are used to determine whether we can mark a job instance as complete.
		/// </summary>
		/// <returns></returns>
		public async Task<IList<JobInstanceSyncTask>> GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync(Guid jobInstanceId)
		{
			// JobInstanceId is repeated in both branches so that the OR cannot match tasks
			// belonging to other job instances.
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(x => (x.JobInstanceId == jobInstanceId && x.Status == SyncTaskStatus.Active && x.RetryCount == 0) ||
																								(x.JobInstanceId == jobInstanceId && x.Status == SyncTaskStatus.Pending && x.PlatformTaskId != null && x.RetryCount == 0));

			return _mapper.Map<IList<JobInstanceSyncTask>>(syncTasks);
		}

		/// <summary>
		/// Returns all active tasks ready for processing which have
		/// previously failed processing/validation.
		/// </summary>
		/// <returns></returns>
		public async Task<IList<JobInstanceSyncTask>> GetActiveSyncTasksThatHavePreviouslyFailedAsync(Guid jobInstanceId)
		{
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(x => x.JobInstanceId == jobInstanceId && x.Status == SyncTaskStatus.Active && x.RetryCount > 0);

			return _mapper.Map<IList<JobInstanceSyncTask>>(syncTasks);
		}

		/// <summary>
		/// Returns the outstanding sync files size for job instance identifier async.
		/// </summary>
		/// <param name="jobInstanceId">The job instance identifier.</param>
		/// <returns></returns>
		public async Task<long> GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(Guid jobInstanceId)
		{
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>(t => t.JobInstanceId == jobInstanceId);
			// Every task for the job counts, whatever its status, each at the fixed estimated
			// size; a job with no tasks gives 0.
			return syncTasks.Count * GenericJobDataFileSizeInBytes;
		}

		/// <summary>
		/// Returns the outstanding sync files size for all sync tasks async.
		/// </summary>
		/// <returns></returns>
		public async Task<long> GetOutstandingSyncTasksFileSizeAsync()
		{
			var syncTasks = await _dataStoreAsync.ReadAsync<JobInstanceSyncTaskTableModel>();
			return syncTasks.Count * GenericJobDataFileSizeInBytes;
		}
	}
}
