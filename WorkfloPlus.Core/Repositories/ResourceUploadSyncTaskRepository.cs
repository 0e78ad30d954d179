/*
 * Persists resource upload sync tasks as table rows through the async data store, with AutoMapper
 * converting between the domain task and its table model in both directions. A task moves through
 * statuses: Pending with no platform id, Pending with a platform id, then Processing, Failed, and
 * back to Processing with its retry count raised. The various read methods select disjoint slices
 * of that lifecycle. Lookups by Guid use the store's keyed find, while lookups by platform id or
 * block number use a predicate find; most updaters do nothing when no row matches.
 */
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
    public class ResourceUploadSyncTaskRepository : IResourceUploadSyncTaskRepository
    {
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IMapper _mapper;

        public ResourceUploadSyncTaskRepository(
            IDataStoreAsync dataStoreAsync, 
            IMapper mapper)
        {
            _dataStoreAsync = dataStoreAsync;
            _mapper = mapper;
        }

        /// <summary>
        /// Maps the domain task to a table row before inserting, so every field the mapper writes
        /// is stored.
        /// </summary>
        public async Task InsertAsync(ResourceUploadSyncTask resourceUploadSyncTask)
        {
            var tableModel = _mapper.Map<ResourceUploadSyncTaskTableModel>(resourceUploadSyncTask);
            await _dataStoreAsync.InsertAsync(tableModel);
        }

        /// <summary>
        /// Maps the whole list in one call and hands it to a single bulk insert.
        /// </summary>
        public async Task InsertManyAsync(IList<ResourceUploadSyncTask> resourceUploadSyncTasks)
        {
            var tableModel = _mapper.Map<IList<ResourceUploadSyncTaskTableModel>>(resourceUploadSyncTasks);
            await _dataStoreAsync.InsertAllAsync(tableModel);
        }

        /// <summary>
        /// Finds the row by its key and deletes what the find returned.
        /// </summary>
        public async Task DeleteAsync(Guid syncTaskId)
        {
            var resourceUploadSyncTask = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(syncTaskId);
            await _dataStoreAsync.DeleteAsync(resourceUploadSyncTask);
        }

        /// <summary>
        /// Only the status column changes; all other stored values on the row stay as they were.
        /// </summary>
        public async Task UpdateSyncTaskStatusAsync(Guid syncTaskId, SyncTaskStatus syncTaskStatus)
        {
            var resourceUploadSyncTask = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(syncTaskId);
            if (resourceUploadSyncTask != null)
            {
                resourceUploadSyncTask.Status = syncTaskStatus;
                await _dataStoreAsync.UpdateAsync(resourceUploadSyncTask);
            }
        }

        /// <summary>
        /// Rows are matched by the keys of the mapped table models, so each task should already
        /// exist in the store.
        /// </summary>
        public async Task UpdateManyAsync(IList<ResourceUploadSyncTask> resourceUploadSyncTasks)
        {
            var tableModel = _mapper.Map<IList<ResourceUploadSyncTaskTableModel>>(resourceUploadSyncTasks);
            await _dataStoreAsync.UpdateAllAsync(tableModel);
        }

        public async Task<IList<ResourceUploadSyncTask>> GetAllResourceUploadSyncTasksAsync()
        {
            var results = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>();
            return results.Select(result => _mapper.Map<ResourceUploadSyncTask>(result)).ToList();
        }

        /// <summary>
        /// Adds up the BlockSize of every stored row for the job instance, for example 512 and 1024
        /// give 1536. With no rows the result is 0.
        /// </summary>
        public async Task<long> GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(Guid jobInstanceId)
        {
            var results = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>(t => t.JobInstanceId == jobInstanceId);
            var blockSizes = results.Select(t => t.BlockSize);
            
            long totalSize = 0;

            foreach (var blocksize in blockSizes)
            {
                totalSize += blocksize;
            }

            return totalSize;
        }

        /// <summary>
        /// Same summing as the per-job version, but over every stored row regardless of status or
        /// job.
        /// </summary>
        public async Task<long> GetOutstandingSyncTasksFileSizeAsync()
        {
            var results = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>();
            var blockSizes = results.Select(t => t.BlockSize);

            long totalSize = 0;

            foreach (var blocksize in blockSizes)
            {
                totalSize += blocksize;
            }

            return totalSize;
        }

        /// <summary>
        /// Any stored row counts as outstanding, whatever its status.
        /// </summary>
        public async Task<bool> HasOutstandingSyncTasksAsync()
        {
            return await _dataStoreAsync.AnyAsync<ResourceUploadSyncTaskTableModel>();
        }

        public async Task<bool> HasOutstandingSyncTasksForJobInstanceIdAsync(Guid jobInstanceId)
        {
            return await _dataStoreAsync.AnyAsync<ResourceUploadSyncTaskTableModel>(s => s.JobInstanceId == jobInstanceId);
        }

        /// <summary>
        /// Pending rows count whether or not they already have a platform id.
        /// </summary>
        public async Task<bool> HasPendingSyncTasksAsync()
        {
            return await _dataStoreAsync.AnyAsync<ResourceUploadSyncTaskTableModel>(s => s.Status == SyncTaskStatus.Pending);
        }

        /// <summary>
        /// Distinct is deferred, so the duplicate removal runs when the caller enumerates the
        /// result.
        /// </summary>
        public async Task<IEnumerable<Guid>> GetJobInstancesWithOutstandingSyncTasksAsync()
        {
            var results = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>();
            return results.Select(r => r.JobInstanceId).Distinct();
        }

        /// <summary>
        /// Claims both Pending and already-Processing rows, sets them all to Processing, and
        /// returns them. For example, two pending and one processing row give three returned tasks,
        /// all Processing. RetryCount is left unchanged.
        /// </summary>
        public async Task<IList<ResourceUploadSyncTask>> ActivatePendingSyncTasksForProcessingAsync()
        {
            var syncTasks = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Pending || x.Status == SyncTaskStatus.Processing);
            // The bulk update runs only when something matched; the empty list is still mapped and
            // returned.
            if (syncTasks.Count > 0)
            {
                foreach (var syncTask in syncTasks)
                {
                    syncTask.Status = SyncTaskStatus.Processing;
                }
                await _dataStoreAsync.UpdateAllAsync(syncTasks);
            }
            return _mapper.Map<IList<ResourceUploadSyncTask>>(syncTasks);
        }

        /// <summary>
        /// Moves every Failed row to Processing and raises its RetryCount by one. This is how a
        /// retry becomes visible to the "previously failed" query.
        /// </summary>
        public async Task<IList<ResourceUploadSyncTask>> ActivateFailedSyncTasksForProcessingAsync()
        {
            var syncTasks = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Failed);
            if (syncTasks.Count > 0)
            {
                foreach (var syncTask in syncTasks)
                {
                    syncTask.Status = SyncTaskStatus.Processing;
                    syncTask.RetryCount++;
                }
                await _dataStoreAsync.UpdateAllAsync(syncTasks);
            }
            return _mapper.Map<IList<ResourceUploadSyncTask>>(syncTasks);
        }

        /// <summary>
        /// Selects first-attempt work. That is either Processing rows with RetryCount 0, or Pending
        /// rows that already have a platform id and have never been retried.
        /// </summary>
        public async Task<IList<ResourceUploadSyncTask>> GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync()
        {
            var syncTasks = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>(x => 
                (x.Status == SyncTaskStatus.Processing && x.RetryCount == 0) || 
                (x.Status == SyncTaskStatus.Pending && x.PlatformTaskId != null && x.RetryCount == 0));
            return _mapper.Map<IList<ResourceUploadSyncTask>>(syncTasks);
        }

        /// <summary>
        /// RetryCount above zero means the row passed through a failed-to-processing reactivation
        /// at least once.
        /// </summary>
        public async Task<IList<ResourceUploadSyncTask>> GetActiveSyncTasksThatHavePreviouslyFailedAsync()
        {
            var syncTasks = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Processing && x.RetryCount > 0);
            return _mapper.Map<IList<ResourceUploadSyncTask>>(syncTasks);
        }

        /// <summary>
        /// Pending rows without a platform id are the ones not yet registered. Those with an id are
        /// returned instead by the "not previously failed" query.
        /// </summary>
        public async Task<IList<ResourceUploadSyncTask>> GetPendingSyncTasksForProcessingAsync()
        {
            var syncTasks = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Pending && x.PlatformTaskId == null);
            return _mapper.Map<IList<ResourceUploadSyncTask>>(syncTasks);
        }

        /// <summary>
        /// Passing null clears the platform id. For a Pending row, that moves it back into the set
        /// returned for processing.
        /// </summary>
        public async Task UpdatePlatformTaskIdAsync(Guid syncTaskId, long? platformTaskId)
        {
            var resourceUploadSyncTask = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(syncTaskId);
            if (resourceUploadSyncTask != null)
            {
                resourceUploadSyncTask.PlatformTaskId = platformTaskId;
                await _dataStoreAsync.UpdateAsync(resourceUploadSyncTask);
            }
        }

        /// <summary>
        /// Finds a single row by platform id and deletes it, doing nothing when none matches.
        /// </summary>
        public async Task DeleteFromPlatformIdAsync(long platformId)
        {
            var tableModel = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(tm => tm.PlatformTaskId == platformId);
            if (tableModel != null)
            {
                await _dataStoreAsync.DeleteAsync(tableModel);
            }
        }

        public async Task UpdateSyncTaskStatusFromPlatformIdAsync(long platformId, SyncTaskStatus syncTaskStatus)
        {
            var resourceUploadSyncTask = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(tm => tm.PlatformTaskId == platformId);
            if (resourceUploadSyncTask != null)
            {
                resourceUploadSyncTask.Status = syncTaskStatus;
                await _dataStoreAsync.UpdateAsync(resourceUploadSyncTask);
            }
        }

        /// <summary>
        /// Puts the row back to Pending with no platform id, so
        /// GetPendingSyncTasksForProcessingAsync picks it up again.
        /// </summary>
        public async Task ResetSyncTaskStatusFromPlatformIdAsync(long platformId)
        {
            var resourceUploadSyncTask = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(tm => tm.PlatformTaskId == platformId);
            if (resourceUploadSyncTask != null)
            {
                resourceUploadSyncTask.Status = SyncTaskStatus.Pending;
                resourceUploadSyncTask.PlatformTaskId = null;
                await _dataStoreAsync.UpdateAsync(resourceUploadSyncTask);
            }
        }

        /// <summary>
        /// Same reset as the platform-id version, but the row is found by its sync task key.
        /// </summary>
        public async Task ResetSyncTaskStatusFromSyncTaskIdAsync(Guid syncTaskId)
        {
            var resourceUploadSyncTask = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(syncTaskId);
            if (resourceUploadSyncTask != null)
            {
                resourceUploadSyncTask.Status = SyncTaskStatus.Pending;
                resourceUploadSyncTask.PlatformTaskId = null;
                await _dataStoreAsync.UpdateAsync(resourceUploadSyncTask);
            }
        }

        /// <summary>
        /// When no row carries the platform id, both values are Guid.Empty, so callers should
        /// compare against that instead of expecting null.
        /// </summary>
        public async Task<(Guid jobInstanceId, Guid syncTaskId)> GetJobInstanceIdAndSyncTaskIdFromPlatformIdAsync(
            long platformId)
        {
            var resourceUploadSyncTask = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(tm => tm.PlatformTaskId == platformId);
            if (resourceUploadSyncTask != null) return (resourceUploadSyncTask.JobInstanceId, resourceUploadSyncTask.SyncTaskId);

            return (Guid.Empty, Guid.Empty);
        }

        public async Task<IList<ResourceUploadSyncTask>> GetFailedSyncTasksForProcessingAsync()
        {
            var syncTasks = await _dataStoreAsync.ReadAsync<ResourceUploadSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Failed);
            return _mapper.Map<IList<ResourceUploadSyncTask>>(syncTasks);
        }

        /// <summary>
        /// Single-row form of ActivateFailedSyncTasksForProcessingAsync. It sets the row to
        /// Processing and raises RetryCount whatever its current status.
        /// </summary>
        public async Task UpdateFailedSyncTaskStatusAsync(Guid syncTaskId)
        {
            var resourceUploadSyncTask = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(syncTaskId);
            if (resourceUploadSyncTask != null)
            {
                resourceUploadSyncTask.Status = SyncTaskStatus.Processing;
                resourceUploadSyncTask.RetryCount++;
                await _dataStoreAsync.UpdateAsync(resourceUploadSyncTask);
            }
        }

        /// <summary>
        /// The row must match both the sync task id and the block number; otherwise nothing is
        /// written.
        /// </summary>
        public async Task UpdateFilePathAsync(Guid syncTaskId, long blockNumber, string filePath)
        {
            var resourceUploadSyncTask =
                await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(x => x.SyncTaskId == syncTaskId && x.BlockNumber == blockNumber);
            if (resourceUploadSyncTask != null)
            {
                resourceUploadSyncTask.BlockDataFilePath = filePath;
                await _dataStoreAsync.UpdateAsync(resourceUploadSyncTask);
            }
        }

        public async Task<ResourceUploadSyncTask> GetResourceUploadSyncTask(Guid syncTaskId)
        {
            var result = await _dataStoreAsync.FindAsync<ResourceUploadSyncTaskTableModel>(syncTaskId);
            return _mapper.Map<ResourceUploadSyncTask>(result);
        }
    }
}
