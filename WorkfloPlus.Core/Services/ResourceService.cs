using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Resource;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services.Support;

namespace WorkfloPlus.Core.Services
{
    public class ResourceService : IResourceService
    {
        private readonly IResourceRepository _resourceRepository;
        private readonly IResourceLocator _resourceLocator;
        private readonly IStorageProvider<Stream> _storageProvider;
        private readonly IJobInstanceRepository _jobInstanceRepository;
        private readonly IEventMessenger _eventMessenger;
        private readonly IResourceUploadSyncTaskRepository _resourceUploadSyncTaskRepository;
        /// <summary>
        /// Static, so every instance of this service shares one lock and cleanup runs one at a time
        /// across them.
        /// </summary>
        private static readonly SemaphoreSlim _lockAsync = new SemaphoreSlim(1,1);
        private readonly ISubscription<SyncUploadMessage> _syncCleanupSubscription;

        public ResourceService(IResourceRepository resourceRepository, IResourceLocator resourceLocator, IStorageProvider<Stream> storageProvider, IJobInstanceRepository jobInstanceRepository, IEventMessenger eventMessenger, IResourceUploadSyncTaskRepository resourceUploadSyncTaskRepository)
        {
            _resourceRepository = resourceRepository;
            _resourceLocator = resourceLocator;
            _storageProvider = storageProvider;
            _jobInstanceRepository = jobInstanceRepository;
            _eventMessenger = eventMessenger;
            _resourceUploadSyncTaskRepository = resourceUploadSyncTaskRepository;

            // Subscribes in the constructor, so each sync upload message triggers a cleanup check
            // for as long as the subscription is held.
            _syncCleanupSubscription = _eventMessenger.Subscribe<SyncUploadMessage>(async message =>
            {
                await ResourceCleanupCheck(message);
            });
        }

        /// <summary>
        /// The path to the folder containing resources will be created if it doesn't already exist
        /// </summary>
        /// <returns>The path to the resources folder</returns>
        public string GetResourcesFolderPath() => _resourceLocator.GetResourcesFolderPath();

        /// <summary>
        /// Is the resource file available at the expected path?
        /// </summary>
        /// <param name="resourceId">The id of the resource</param>
        /// <returns>True if file exists, false otherwise</returns>
        public bool IsResourceFileAvailable(Guid resourceId) => _resourceLocator.IsResourceFileAvailable(resourceId);

        /// <summary>
        /// To be called after the resource file has been saved (or a file already exists)
        /// </summary>
        /// <param name="resourceModel"></param>
        /// <returns></returns>
        public async Task<bool> CreateOrUpdateResourceAsync(ResourceModel resourceModel)
        {
            Exception.Throw.IfNull(resourceModel, nameof(resourceModel));

            return await _resourceRepository.CreateOrUpdateAsync(resourceModel);
        }

        /// <summary>
        /// Get a resource {non-empty resourceId}
        /// Returns null when non-existant
        /// </summary>
        /// <param name="resourceId">The corresponding Id</param>
        public async Task<ResourceModel> GetResourceIfExistsAsync(Guid resourceId)
        {
            Exception.Throw.IfNullOrEmptyGuid(resourceId, nameof(resourceId));

            return await _resourceRepository.GetResourceIfExistsAsync(resourceId);
        }

        /// <summary>
        /// Save the resource stream to disk
        /// </summary>
        public Task<bool> SaveResourceStreamAsync(string filename, Stream stream, CancellationToken cancellationToken)
        {
            return _storageProvider.StoreAsync(filename, stream, cancellationToken);
        }

        /// <summary>
        /// Get the path of the local resource
        /// Returns null when no resource exists
        /// </summary>
        /// <param name="resourceId">The resource Id</param>
        public string GetResourcePathIfExists(Guid resourceId)
        {
            Exception.Throw.IfNullOrEmptyGuid(resourceId, nameof(resourceId));

            return _resourceLocator.GetResourceFilePath(resourceId);
        }

        public void DeleteResourceIfExists(Guid resourceId)
        {
            Exception.Throw.IfNullOrEmptyGuid(resourceId, nameof(resourceId));

            // Returns early when the main file is missing, so an orphaned thumbnail is not
            // removed.
            if (!_resourceLocator.IsResourceFileAvailable(resourceId)) return;

            var fullPath = _resourceLocator.GetResourceFilePath(resourceId);
            _storageProvider.DeleteFile(fullPath);

            // The thumbnail path is built by appending "_thumb" to the id in the file path, e.g.
            // <id>.jpg becomes <id>_thumb.jpg.
            var fullThumbnailPath = fullPath.Replace(resourceId.ToString(), resourceId + "_thumb");
            if (_storageProvider.CheckFileExists(fullThumbnailPath))
            {
                _storageProvider.DeleteFile(fullThumbnailPath);
            }
        }

        /// <summary>
        /// Cleaning up resources after a successful sync has occurued and there are
        /// no outstanding tasks (e.g. resources) to be uploaded
        /// </summary>
        public async Task ResourceCleanupCheck(SyncUploadMessage syncUploadMessage)
        {
            try
            {
                // The wait is inside the try block, so the finally releases the lock on every
                // path, including the early return below.
                await _lockAsync.WaitAsync();

                // Only a successful sync starts a cleanup; every other message type just takes and
                // releases the lock.
                if (syncUploadMessage.MessageType != SyncUploadMessageType.SyncSucceeded) return;

                IEnumerable<JobInstanceModel> finishedJobInstances = await _jobInstanceRepository.GetFinishedJobInstancesAsync();

                foreach (var jobInstance in finishedJobInstances)
                {
                    var resourcesExist = await
                        _resourceUploadSyncTaskRepository.HasOutstandingSyncTasksForJobInstanceIdAsync(jobInstance.JobInstanceId);

                    // A job that still has resources waiting to upload keeps its files until a
                    // later successful sync.
                    if (resourcesExist) continue;

                    var resources = await _resourceRepository.GetResourcesForJobInstanceIdAsync(jobInstance.JobInstanceId);

                    foreach (var resource in resources)
                    {
                        DeleteResourceIfExists(resource.ResourceId);
                    }

                    // Database rows are removed only after their files are deleted, so a failed
                    // file delete leaves the rows in place for a retry.
                    await _resourceRepository.DeleteAllResourcesForJobInstanceIdAsync(jobInstance.JobInstanceId);
                }
            }
            finally
            {
                _lockAsync.Release();
            }
        }
    }
}
