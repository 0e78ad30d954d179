/*
 * Adds Android-specific behaviour to the shared base download service: handling finished downloads
 * and polling for progress. Queuing a download, or asking whether one is running, starts a
 * repeating timer. On each tick the timer reports progress for every platform download, and it
 * unhooks itself once the platform has none. When a download finishes, its stored task is read
 * under the base class's download-task lock, the file is moved into storage, the platform and
 * repository entries are removed, and a finished message is published. A sweep method sends every
 * finished platform download that still has a stored task through that same completion path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Download;
using WorkfloPlus.Core.Controllers.Support;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.Services.Support;
using WorkfloPlus.Core.WebApi.WorkflowFiles;
using ITimer = WorkfloPlus.Core.Controllers.Support.ITimer;

namespace Services.Support.Download.Droid
{
    /// <summary>
    /// Completion and sweep entry points that platform code calls in addition to the base service's
    /// operations.
    /// </summary>
    public interface IDroidDownloadService
    {
        Task OnDownloadCompleteAsync(long downloadId);
        Task UpdateAllDownloadTaskStatesAsync();
    }

    public class DroidDownloadService : BaseDownloadService, IDroidDownloadService
    {
        /// <summary>
        /// Assigned to the timer's Interval each time polling starts.
        /// </summary>
        private const int PollingTimerInterval = 1000;
        private readonly ITimer _progressTimer;
        private readonly IWorkflowFileMessaging _workflowFileMessaging;
        private readonly IFile _file;
        private readonly IStorageProvider<Stream> _streamStorageProvider;
        private readonly IEventMessenger _eventMessenger;
        private readonly IDroidDownloaderComponent _downloaderComponent;
        private readonly ILogger _logger;
        private readonly IDownloadTaskRepository _downloadTaskRepo;

        public DroidDownloadService(
            IDroidDownloaderComponent downloaderComponent, ILogger logger, IDownloadTaskRepository downloadTaskRepo,
            ITimer timer, IWorkflowFileMessaging workflowFileMessaging, IWorkflowFilesApi workflowFilesApi, IFile file,
            IStorageProvider<Stream> streamStorageProvider, IEventMessenger eventMessenger)
            : base(downloaderComponent, logger, downloadTaskRepo, workflowFileMessaging, workflowFilesApi, eventMessenger)
        {
            _downloaderComponent = downloaderComponent;
            _logger = logger;
            _downloadTaskRepo = downloadTaskRepo;
            _progressTimer = timer;
            _workflowFileMessaging = workflowFileMessaging;
            _file = file;
            _streamStorageProvider = streamStorageProvider;
            _eventMessenger = eventMessenger;
        }

        /// <summary>
        /// Polling starts as soon as the base call returns its task, before that task completes.
        /// The task is handed back unawaited, so the caller still sees the base result or
        /// exception.
        /// </summary>
        public override Task<long> QueueDownloadAsync(DownloadTaskType downloadTaskType, Guid jobId, Guid versionId, CancellationToken cancellationToken)
        {
            var result = base.QueueDownloadAsync(downloadTaskType, jobId, versionId, cancellationToken);
            BeginProgressPolling();
            return result;
        }

        /// <summary>
        /// A status check also restarts polling, so any download the platform still holds gets
        /// progress reports again.
        /// </summary>
        public override Task<bool> IsDownloadingAsync(Guid jobId, Guid jobVersionId)
        {
            var result = base.IsDownloadingAsync(jobId, jobVersionId);
            BeginProgressPolling();
            return result;
        }

        public async Task OnDownloadCompleteAsync(long downloadId)
        {
            // Uses the first state the platform returns for this id. Having none means the
            // platform has no record of the download, so the call only logs and returns.
            var completedDownload = _downloaderComponent.GetDownloadStateById(downloadId).FirstOrDefault();
            if (completedDownload == null)
            {
                _logger.Error(
                    $"DownloadId Not Known - DownloadID: {downloadId}", "D:\\a\\1\\s\\Services.Support\\Download\\Services.Support.Download\\Droid\\DroidDownloadService.cs",
                                    "OnDownloadCompleteAsync");
                return;
            }

            switch (completedDownload.Status)
            {
                case (DownloadResultStatus.Successful):
                    _logger.Info($"Download Completed Successfully - DownloadID: {downloadId}",
                        "D:\\a\\1\\s\\Services.Support\\Download\\Services.Support.Download\\Droid\\DroidDownloadService.cs", "OnDownloadCompleteAsync");
                    // Serialises repository and file work with the base class's other users of
                    // this lock. The finally block releases it on every path, including the early
                    // return for collections.
                    await _dbDownloadTasksLock.WaitAsync();
                    try
                    {
                        var download = await _downloadTaskRepo.GetDownloadByDownloadIdAsync(downloadId);
                        // Job files are stored under their version id. A Collection download is
                        // stored under its CollectionFileName instead.
                        var fileName = download.VersionId.ToString();
                        if (download.Type == DownloadTaskType.Collection)
                            fileName = download.CollectionFileName;
                        var destFilePath = _streamStorageProvider.GetPath(true, fileName);

                        //Incase the file for some reason already exists, clear it out before moving
                        if (_file.Exists(destFilePath)) _file.Delete(destFilePath);
                        // Deleting an existing file first leaves the destination path free for the
                        // move.
                        _file.Move(completedDownload.DestinationFilePath, destFilePath);
                        _logger.Info($"{download.Type} saved to {destFilePath}", "D:\\a\\1\\s\\Services.Support\\Download\\Services.Support.Download\\Droid\\DroidDownloadService.cs",
                            "OnDownloadCompleteAsync");

                        // Removing both the platform entry and the stored task means a later sweep
                        // no longer finds a match for this id and will not handle it twice.
                        _downloaderComponent.RemoveDownloadsById(downloadId);
                        await _downloadTaskRepo.DeleteAsync(downloadId);

                        // A collection finish is announced on the event messenger as Finished at
                        // 100 percent, and the method returns without sending the job-file
                        // message.
                        if (download.Type == DownloadTaskType.Collection)
                        {
                            var msg = new CollectionDownloadProgressMessage
                            {
                                CollectionId = download.CollectionId,
                                DownloadStatus = FileDownloadStatus.Finished,
                                PercentComplete = 100
                            };
                            _eventMessenger.Publish(msg);
                            return;
                        }

                        // A job-file finish reports whatever percentage the platform recorded for
                        // the download.
                        _workflowFileMessaging.PublishDownloadFinishedMessage(download.JobId, download.VersionId,
                            completedDownload.PercentDownloaded);
                    }
                    finally
                    {
                        _dbDownloadTasksLock.Release();
                    }
                    break;
                // A failure logs the URL and the platform's error, then passes the id to the base
                // CancelDownloadAsync with no cancellation token. Any other status has no case and
                // is ignored.
                case (DownloadResultStatus.Failed):
                    _logger.Info($"Download Failed - DownloadID: {downloadId}. Url - {completedDownload.DestinationUrl}",
                        "D:\\a\\1\\s\\Services.Support\\Download\\Services.Support.Download\\Droid\\DroidDownloadService.cs", "OnDownloadCompleteAsync");
                    _logger.Error(completedDownload.ErrorDescription,
                        "D:\\a\\1\\s\\Services.Support\\Download\\Services.Support.Download\\Droid\\DroidDownloadService.cs", "OnDownloadCompleteAsync");
                    await CancelDownloadAsync(downloadId, CancellationToken.None);
                    break;
            }
        }

        /// <summary>
        /// Reconciles the two sources of truth: only finished platform downloads that also have a
        /// stored task are completed.
        /// </summary>
        public async Task UpdateAllDownloadTaskStatesAsync()
        {
            var finishedDownloads = _downloaderComponent.GetFinishedDownloads();
            var dbDownloads = await _downloadTaskRepo.GetAllDownloadsAsync();

            var completedDownloads = MatchPlatformQueueAgainstRepo(finishedDownloads, dbDownloads);

            foreach (var downloadId in completedDownloads)
            {
                // Completions run one at a time, and each one takes the download-task lock itself.
                await OnDownloadCompleteAsync(downloadId);
            }
        }

        #region PollingUpdates

        /// <summary>
        /// The Enabled check keeps a second call from attaching the Elapsed handler again while
        /// polling is already running.
        /// </summary>
        private void BeginProgressPolling()
        {
            if (!_progressTimer.Enabled)
            {
                _progressTimer.Interval = PollingTimerInterval;
                _progressTimer.Elapsed += ProgressTimerElapsedAsync;
                _progressTimer.AutoReset = true;
                _progressTimer.Enabled = true;
                _progressTimer.Start();
            }
        }

        /// <summary>
        /// An async void event handler, so the timer does not await it. Reports for one tick are
        /// awaited one after another.
        /// </summary>
        private async void ProgressTimerElapsedAsync(object sender, ElapsedEventArgs e)
        {
            var downloads = _downloaderComponent.GetAllDownloads();

            if (downloads.Any())
            {
                foreach (var download in downloads)
                {
                    await ReportProgressAsync(download.Id, download.PercentDownloaded);
                }
            }
            else
            {
                // Unsubscribing here balances the subscription in BeginProgressPolling, so a later
                // restart attaches the handler only once.
                _progressTimer.Stop();
                _progressTimer.Elapsed -= ProgressTimerElapsedAsync;
            }
        }

        /// <summary>
        /// Keeps the ids of platform downloads that have a repository task with the same
        /// PlatformDownloadId. For example, if the finished ids are 5 and 7 and only 7 is stored,
        /// the result is [7]. The platform's order is kept, and an id the platform lists twice
        /// appears twice.
        /// </summary>
        private long[] MatchPlatformQueueAgainstRepo(IEnumerable<DownloadResult> platformDownloads,
            IList<DownloadTaskModel> downloadTaskModels)
        {
            var completedDownloads = new List<long>();
            foreach (var download in platformDownloads)
            {
                if (downloadTaskModels.Any(x => x.PlatformDownloadId == download.Id))
                {
                    completedDownloads.Add(download.Id);
                }
            }

            return completedDownloads.ToArray();
        }

        #endregion
    }
}
