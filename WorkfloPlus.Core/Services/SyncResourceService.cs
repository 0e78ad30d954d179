/*
 * Turns a stored resource file into per-block upload sync tasks and makes sure a resource upload
 * queue service is queued to process them. SyncUploadResourceAsync reads the file's name, type and
 * length, waits and re-reads while the length is zero, then splits the length into blocks of at
 * most MaxBlockSize. It inserts one pending task per block before the platform queue check. A
 * recovery method resets stalled active tasks and re-queues the service when pending work is left.
 * The remaining methods pass outstanding-task queries straight through to the repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Services.Support.Sync;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services.Support;

namespace WorkfloPlus.Core.Services
{
    public class SyncResourceService : ISyncResourceService
    {
        /// <summary>
        /// Upper bound for one upload block, in the same units GetFileLength returns; every block
        /// but the last has exactly this size.
        /// </summary>
        private const int MaxBlockSize = 512000;

        private readonly ILogger _logger;
        private readonly IStorageProvider<Stream> _streamStorageProvider;
        private readonly IResourceLocator _resourceLocator;
        private readonly IResourceUploadSyncTaskRepository _resourceUploadSyncTaskRepository;
        private readonly IPlatformSyncQueue _platformSyncQueue;
        /// <summary>
        /// Supplies MaxRetries and RetryDelayInSeconds for the wait loop that runs while the
        /// resource file's length reads as zero.
        /// </summary>
        private readonly ISyncResourceServiceRetryDelay _syncResourceServiceRetryDelay;


        public SyncResourceService(ILogger logger, 
            IStorageProvider<Stream> streamStorageProvider, 
            IResourceLocator resourceLocator, 
            IResourceUploadSyncTaskRepository resourceUploadSyncTaskRepository,
            IPlatformSyncQueue platformSyncQueue,
            ISyncResourceServiceRetryDelay syncResourceServiceRetryDelay)
        {
            _logger = logger;
            _streamStorageProvider = streamStorageProvider;
            _resourceLocator = resourceLocator;
            _resourceUploadSyncTaskRepository = resourceUploadSyncTaskRepository;
            _platformSyncQueue = platformSyncQueue;
            _syncResourceServiceRetryDelay = syncResourceServiceRetryDelay;
        }

        /// <summary>
        /// Builds and stores the block tasks for one resource, tagging each with the job instance
        /// so job-level queries can find them.
        /// </summary>
        public async Task SyncUploadResourceAsync(Guid resourceId, Guid jobInstanceId)
        {
            // A resource without an available file returns quietly: no tasks, no queueing and no
            // exception.
            if(!_resourceLocator.IsResourceFileAvailable(resourceId))
            {
                return;
            }

            // The first length read counts as attempt 1, so the loop waits at most MaxRetries - 1
            // times; with MaxRetries 3 that is two delays and three reads in all.
            var currentRetry = 1;

            var resourceFilePath = _resourceLocator.GetResourceFilePath(resourceId);
            var resourceFileName = _streamStorageProvider.GetFileName(resourceFilePath);
            var resourceFileExtension = _streamStorageProvider.GetFileExtension(resourceFilePath);
            var resourceFileMimeType = _streamStorageProvider.GetMimeType(resourceFilePath);
            var resourceFileLength = _streamStorageProvider.GetFileLength(resourceFilePath);

            while (resourceFileLength == 0 && currentRetry < _syncResourceServiceRetryDelay.MaxRetries)
            {
                currentRetry++;

                _logger.Warn($"Resource {resourceFileName} has a zero file length. Retrying in {_syncResourceServiceRetryDelay.RetryDelayInSeconds} seconds.");

                await Task.Delay(TimeSpan.FromSeconds(_syncResourceServiceRetryDelay.RetryDelayInSeconds));

                resourceFileLength = _streamStorageProvider.GetFileLength(resourceFilePath);

                _logger.Info($"Resource {resourceFileName} file length: {resourceFileLength}.");
            }

            // The length is still zero after the retries run out, so the call throws before any
            // task is created or inserted.
            if(resourceFileLength == 0)
            {
                throw new WorkfloPlusException($"Unable to get file length for resource {resourceId}");
            }

            // Rounds up so a partial tail gets its own block; 1,200,000 / 512,000 = 2.34 gives 3
            // blocks, while exactly 1,024,000 gives 2.
            var numBlocks = (long) Math.Ceiling(resourceFileLength / (double) MaxBlockSize);

            var tasks = new List<ResourceUploadSyncTask>();

            for (long blockNum = 0; blockNum < numBlocks; blockNum++)
            {
                long blockNumber = blockNum + 1;
                // Only the final block takes the remainder; for 1,200,000 the blocks are 512,000
                // at offset 0, 512,000 at 512,000 and 176,000 at 1,024,000, numbered 1 to 3.
                int blockSize = blockNum == numBlocks - 1 ? (int)(resourceFileLength - blockNum * MaxBlockSize) : MaxBlockSize;
                long blockOffset = blockNum * MaxBlockSize;

                var task = new ResourceUploadSyncTask
                {
                    SyncTaskId = Guid.NewGuid(),
                    Status = SyncTaskStatus.Pending,
                    BlockNumber = blockNumber,
                    BlockOffset = blockOffset,
                    BlockSize = blockSize,
                    FileContentType = resourceFileMimeType,
                    FileExtension = resourceFileExtension,
                    FileLength = resourceFileLength,
                    Filename = resourceFileName,
                    NumBlocks = numBlocks,
                    ResourceId = resourceId,
                    JobInstanceId = jobInstanceId
                };

                tasks.Add(task);
            }

            _logger.Info($"Adding ResourceUploadSyncTasks ResourceId=[{resourceId}] has {numBlocks} blocks");
            // All block tasks go to the repository in one call, and this happens before the queue
            // check below.
            await _resourceUploadSyncTaskRepository.InsertManyAsync(tasks);
            _logger.Info($"Finished Adding ResourceUploadSyncTasks ResourceId=[{resourceId}]");


            // When the upload service is already pending or active, no second one is queued; the
            // new pending tasks stay in the repository.
            if (_platformSyncQueue.IsResourceUploadSyncQueueServicePendingOrActive())
            {
                _logger.Info("ResourceUploadSyncQueueService is already pending or active");
            }
            else
            {
                var platformJobId = await _platformSyncQueue.QueueResourceUploadSyncQueueServiceAsync();

                _logger.Info($"Queued ResourceUploadSyncQueueService PlatformJobId=[{platformJobId}]");
            }
        }

        /// <summary>
        /// Recovery path for resource upload tasks; it does nothing while the upload service is
        /// pending or active.
        /// </summary>
        public async Task RequeueResourceUploadSyncQueueServiceIfHasOutstandingSyncTasksAsync()
        {
            if(!_platformSyncQueue.IsResourceUploadSyncQueueServicePendingOrActive())
            {
                // remove all resource tasks from the queue
                _platformSyncQueue.DequeueAllResourceTasks();

                // See if we have any stalled tasks (i.e. tasks that are still in progress but not actually receiving any updates/progress
                var stalledTasks = await _resourceUploadSyncTaskRepository.GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync();

                if (stalledTasks.Count > 0)
                {
                    _logger.Info($"Found {stalledTasks.Count} stalled sync tasks");

                    foreach (var task in stalledTasks)
                    {
                        _logger.Info($"Resetting stalled SyncTaskId=[{task.SyncTaskId}] status to pending");

                        // Stalled tasks go back to pending and lose their platform task id, so
                        // they look like tasks that were never started.
                        task.Status = SyncTaskStatus.Pending;
                        task.PlatformTaskId = null;
                    }

                    // The status changes above exist only in memory until this one batch update
                    // writes them all.
                    await _resourceUploadSyncTaskRepository.UpdateManyAsync(stalledTasks);
                }

                // Check if there are any pending tasks (should normally also be the case where a previous run of the ResourceUploadSyncQueueService failed/was exited before completing
                var hasPendingSyncTasks = await _resourceUploadSyncTaskRepository.HasPendingSyncTasksAsync();

                // The pending check comes after the reset, so tasks reset just above are enough on
                // their own to re-queue the service.
                if(hasPendingSyncTasks)
                {
                    var platformJobId = await _platformSyncQueue.QueueResourceUploadSyncQueueServiceAsync();

                    _logger.Info($"Re-queued ResourceUploadSyncQueueService PlatformJobId=[{platformJobId}]");
                }
            }
        }

        /// <summary>
        /// Returns true when the repository reports no outstanding tasks for the job instance; the
        /// id first goes through the guard call.
        /// </summary>
        public async Task<bool> HasJobInstanceSynchronizedAsync(Guid jobInstanceId)
        {
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));
            return !await _resourceUploadSyncTaskRepository.HasOutstandingSyncTasksForJobInstanceIdAsync(jobInstanceId);
        }

        /// <summary>
        /// The methods from here on pass results straight through from the repository, with no
        /// filtering of their own.
        /// </summary>
        public async Task<bool> HasOutstandingSyncTasksAsync()
        {
            return await _resourceUploadSyncTaskRepository.HasOutstandingSyncTasksAsync();
        }

        public async Task<IEnumerable<Guid>> GetJobInstancesWithOutstandingSyncTasksAsync()
        {
            return await _resourceUploadSyncTaskRepository.GetJobInstancesWithOutstandingSyncTasksAsync();
        }

        public async Task<long> GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(Guid jobInstanceId)
        {
            return await _resourceUploadSyncTaskRepository.GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(jobInstanceId);
        }
        public async Task<long> GetOutstandingSyncTasksFileSizeAsync()
        {
            return await _resourceUploadSyncTaskRepository.GetOutstandingSyncTasksFileSizeAsync();
        }
    }
}
