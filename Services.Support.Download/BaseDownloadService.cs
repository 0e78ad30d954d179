/*
 * Links three stores of download state. The first is the platform downloader's queue, addressed by
 * a long download id. The second is the download task repository, holding one row per queued
 * download under that same id. The third is the messages that tell the app about starts, progress,
 * failures and cancellations. Queueing writes the platform entry and the row together under one
 * semaphore, cancelling removes both under it, and the is-downloading checks delete rows whose
 * platform entry has gone. Workflow zips and collection CSVs share this path; they differ only in
 * how the row is filled and in which messenger reports on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Models.Download;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;
using WorkfloPlus.Core.WebApi.WorkflowFiles;

namespace Services.Support.Download
{
    /// <summary>
    /// Queues workflow zips and collection CSVs on the platform downloader and keeps one download
    /// task row per queued download until the platform side completes it or it is cancelled.
    /// The file is written beside its final name (with DownloadSuffix) and moved there on completion.
    /// </summary>
    public class BaseDownloadService : IDownloadService
    {
        /// <summary>
        /// Appended in QueueAsync to every queued file name, for workflow and collection downloads
        /// alike.
        /// </summary>
        public const string DownloadSuffix = ".download";

        /// <summary>
        /// A semaphore rather than a lock statement because the guarded sections await repository
        /// calls; a count of one lets one caller in at a time. It is protected so derived services
        /// can take the same lock.
        /// </summary>
        protected readonly SemaphoreSlim _dbDownloadTasksLock = new SemaphoreSlim(1, 1);
        private readonly IDownloaderComponent _downloaderComponent;
        private readonly ILogger _logger;
        private readonly IDownloadTaskRepository _downloadTaskRepo;
        private readonly IWorkflowFileMessaging _workflowFileMessaging;
        private readonly IWorkflowFilesApi _workflowFilesApi;
        private readonly IEventMessenger _eventMessenger;

        public BaseDownloadService(IDownloaderComponent downloaderComponent, ILogger logger, IDownloadTaskRepository downloadTaskRepo,
            IWorkflowFileMessaging workflowFileMessaging, IWorkflowFilesApi workflowFilesApi, IEventMessenger eventMessenger)
        {
            _downloaderComponent = downloaderComponent;
            _logger = logger;
            _downloadTaskRepo = downloadTaskRepo;
            _workflowFileMessaging = workflowFileMessaging;
            _workflowFilesApi = workflowFilesApi;
            _eventMessenger = eventMessenger;
        }

        /// <summary>
        /// Asks the server for the version's download url, then queues it; the file is stored under the version id.
        /// </summary>
        public virtual async Task<long> QueueDownloadAsync(DownloadTaskType downloadTaskType, Guid jobId, Guid versionId, CancellationToken cancellationToken)
        {
            // The url is fetched from the API on every call rather than stored beforehand.
            var urlResult = await _workflowFilesApi.GetDownloadUrlFromApiAsync(jobId, versionId, cancellationToken);
            // Checked after the API call so that a request cancelled in the meantime queues
            // nothing.
            cancellationToken.ThrowIfCancellationRequested();
            // A successful call that returns an empty url counts as a failure too.
            if (!urlResult.WasSuccessful || string.IsNullOrEmpty(urlResult.Result))
            {
                var error = new WorkfloPlusException($"No download url for JobId=[{jobId}] VersionId=[{versionId}]: {urlResult.Status}", urlResult.Exception);
                // Listeners hear of the failure before the exception reaches the caller.
                _workflowFileMessaging.PublishDownloadException(jobId, versionId, error);
                throw error;
            }

            var downloadTask = new DownloadTaskModel { Type = downloadTaskType, JobId = jobId, VersionId = versionId, RequestUrl = urlResult.Result };
            // The row keeps the job and version ids so later progress and cancel messages can name
            // them.
            var downloadId = await QueueAsync(downloadTask, versionId.ToString());
            // Published only after QueueAsync has stored the row; if it throws, no started message
            // goes out.
            _workflowFileMessaging.PublishDownloadStartedMessage(jobId, versionId);
            return downloadId;
        }

        /// <summary>
        /// Queues the collection's CSV; the file is stored under the collection id, where the collections sync imports it.
        /// </summary>
        public virtual async Task<long> QueueCollectionDownloadAsync(CollectionModel collectionModel, CancellationToken cancellationToken)
        {
            // No API call is made here: the CSV url already comes on the collection model.
            cancellationToken.ThrowIfCancellationRequested();
            var downloadTask = new DownloadTaskModel
            {
                Type = DownloadTaskType.Collection,
                CollectionId = collectionModel.CollectionId,
                CollectionFileName = collectionModel.CollectionId,
                RequestUrl = collectionModel.CsvDownloadUrl
            };
            var downloadId = await QueueAsync(downloadTask, collectionModel.CollectionId);
            // Announces 0% so listeners see the collection as in progress straight away.
            PublishCollectionMessage(collectionModel.CollectionId, FileDownloadStatus.InProgress, 0);
            return downloadId;
        }

        public async Task<bool> CancelJobDownloadsAsync(Guid jobId, Guid jobVersionId, CancellationToken cancellationToken = default)
        {
            // Rows are read outside the lock; each cancel below takes the lock on its own.
            var downloadTasks = await _downloadTaskRepo.GetDownloadTaskByVersionIdAsync(jobId, jobVersionId);
            foreach (var downloadTask in downloadTasks)
            {
                // If the token is cancelled partway, the wait in CancelDownloadAsync throws and
                // the remaining downloads stay queued.
                await CancelDownloadAsync(downloadTask.PlatformDownloadId, cancellationToken);
            }

            // True means rows were found, even rows whose platform download no longer existed.
            return downloadTasks.Any();
        }

        public virtual async Task<bool> IsDownloadingAsync(Guid jobId, Guid jobVersionId)
        {
            // Deletes stale rows along the way, so a later check or queue starts from live rows
            // only.
            return await HasLiveDownloadsAsync(await _downloadTaskRepo.GetDownloadTaskByVersionIdAsync(jobId, jobVersionId));
        }

        public async Task<bool> IsCollectionDownloadingAsync(string collectionId)
        {
            return await HasLiveDownloadsAsync(await _downloadTaskRepo.GetDownloadTaskByCollectionIdAsync(collectionId));
        }

        /// <summary>
        /// Removes the download from the platform (with its partial file) and its task row, and
        /// announces the cancellation. An id without a row is only removed from the platform.
        /// </summary>
        public async Task CancelDownloadAsync(long downloadId, CancellationToken cancellationToken)
        {
            // The wait honours the token; a cancelled wait throws before anything is removed.
            await _dbDownloadTasksLock.WaitAsync(cancellationToken);
            try
            {
                // Removed from the platform before the row is looked up, so the platform entry
                // goes even when no row matches.
                _downloaderComponent.RemoveDownloadsById(downloadId);
                var downloadTask = await _downloadTaskRepo.GetDownloadByDownloadIdAsync(downloadId);
                if (downloadTask == null)
                {
                    return;
                }

                await _downloadTaskRepo.DeleteAsync(downloadId);
                _logger.Info($"Download cancelled - DownloadID: {downloadId}");
                // The row's type picks the messenger: collections are reported by collection id,
                // workflows by job and version id.
                if (downloadTask.Type == DownloadTaskType.Collection)
                {
                    PublishCollectionMessage(downloadTask.CollectionId, FileDownloadStatus.Cancelled, 0);
                }
                else
                {
                    _workflowFileMessaging.PublishDownloadCancelledMessage(downloadTask.JobId, downloadTask.VersionId);
                }
            }
            finally
            {
                // Released in finally, so the early return and any exception also free the lock.
                _dbDownloadTasksLock.Release();
            }
        }

        public async Task ReportProgressAsync(long downloadId, int percentComplete)
        {
            // Read without the lock and only reads; a download with no row reports nothing.
            var downloadTask = await _downloadTaskRepo.GetDownloadByDownloadIdAsync(downloadId);
            if (downloadTask == null)
            {
                return;
            }

            if (downloadTask.Type == DownloadTaskType.Collection)
            {
                // The percentage is passed on unchanged, so 40 from the platform reaches listeners
                // as 40.
                PublishCollectionMessage(downloadTask.CollectionId, FileDownloadStatus.InProgress, percentComplete);
            }
            else
            {
                _workflowFileMessaging.PublishDownloadProgressMessage(downloadTask.JobId, downloadTask.VersionId, percentComplete);
            }
        }

        private async Task<long> QueueAsync(DownloadTaskModel downloadTask, string fileName)
        {
            // The row is written under the lock, so a completion arriving at once waits for it.
            await _dbDownloadTasksLock.WaitAsync();
            try
            {
                // A new row id on every call, separate from the platform id that the other methods
                // key on.
                downloadTask.DownloadTaskId = Guid.NewGuid();
                // The platform's id keys the row and is the value handed back to callers.
                downloadTask.PlatformDownloadId = _downloaderComponent.QueueDownload(downloadTask.RequestUrl, fileName + DownloadSuffix);
                try
                {
                    await _downloadTaskRepo.InsertAsync(downloadTask);
                }
                catch
                {
                    // A download without a row could never be cancelled or reported through this
                    // service, so it is removed from the platform before the error is rethrown.
                    _downloaderComponent.RemoveDownloadsById(downloadTask.PlatformDownloadId);
                    // A bare throw keeps the original exception and its stack.
                    throw;
                }

                _logger.Info($"{downloadTask.Type} download queued - DownloadID: {downloadTask.PlatformDownloadId}");
                return downloadTask.PlatformDownloadId;
            }
            finally
            {
                _dbDownloadTasksLock.Release();
            }
        }

        /// <summary>
        /// Rows whose download the platform no longer knows (e.g. after its queue was cleared) are
        /// stale: they are deleted so the file can be queued again.
        /// </summary>
        private async Task<bool> HasLiveDownloadsAsync(IList<DownloadTaskModel> downloadTasks)
        {
            // Stays false for an empty list.
            var live = false;
            await _dbDownloadTasksLock.WaitAsync();
            try
            {
                foreach (var downloadTask in downloadTasks)
                {
                    // An empty state sequence means the platform no longer has this id: with rows
                    // A and B where only A is known, B's row is deleted and the result is true.
                    if (_downloaderComponent.GetDownloadStateById(downloadTask.PlatformDownloadId).Any())
                    {
                        live = true;
                        // Keeps looping after a live row so every stale row in the list is removed
                        // in one pass.
                        continue;
                    }

                    _logger.Warn($"Download task without a platform download removed - DownloadID: {downloadTask.PlatformDownloadId}");
                    await _downloadTaskRepo.DeleteAsync(downloadTask.PlatformDownloadId);
                }
            }
            finally
            {
                _dbDownloadTasksLock.Release();
            }

            return live;
        }

        private void PublishCollectionMessage(string collectionId, FileDownloadStatus status, int percentComplete)
        {
            _eventMessenger.Publish(new CollectionDownloadProgressMessage { CollectionId = collectionId, DownloadStatus = status, PercentComplete = percentComplete });
        }
    }
}
