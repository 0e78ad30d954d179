/*
 * An Android job service that downloads one workflow file for each scheduled job, using a sync
 * task read from the job's extras. OnStartJob sets up the shared dependencies once, records a
 * cancellation source under the job id, and starts the download on a background task without
 * waiting for it. ProcessWorkflowFileDownload subscribes to cancel messages while any download is
 * tracked, and reports failures through the sync service and file messaging. It always deletes the
 * stored sync task, releases the job's token and calls JobFinished. The tokens can be cancelled by
 * OnStopJob, by a cancel message carrying the job id, or by disposal.
 */
using Android.App;
using Android.App.Job;
using Autofac;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.DataConversion;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Sync;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi.WorkflowFiles;

namespace WorkfloPlus.AndroidSyncQueue
{
    /// <summary>
    /// The BIND_JOB_SERVICE permission limits binding to the system job scheduler, as Android
    /// requires for a JobService.
    /// </summary>
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class WorkflowFileDownloadSyncQueueService : Android.App.Job.JobService
    {
        /// <summary>
        /// Static, so one lock covers initialization, the token dictionary and the message
        /// subscription across threads and instances.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// Key under which OnStartJob reads the serialized sync task from the job's extras bundle.
        /// </summary>
        public const string WorkflowFileSyncTaskBundleIdentifier = "WorkflowFileSyncTask";

        private const string AnalyticsEventSyncTaskStarted = "SyncTask Started";

        private const string AnalyticsEventSyncTaskSuccessful = "SyncTask Successful";

        private const string AnalyticsEventSyncTaskFailed = "SyncTask Failed";

        /// <summary>
        /// Set once by InitializeIfRequired so the container lookups run a single time per service
        /// instance.
        /// </summary>
        private bool _isInitialized;

        private IStorageProvider<string> _storageProvider;

        private ILogger _logger;

        private IDataConverter _dataConverter;

        private IAnalytics _analytics;

        private IWorkflowFileSyncTaskRepository _workflowFileSyncTaskRepository;

        private IWorkflowFilesApi _workflowFilesApi;

        /// <summary>
        /// Maps the platform job id to its sync task and cancellation source. Entries are added in
        /// OnStartJob and removed in ProcessWorkflowFileDownload's finally block.
        /// </summary>
        private IDictionary<int, Tuple<WorkflowFileSyncTask, CancellationTokenSource>> _cancellationTokens;

        private IEventMessenger _eventMessenger;

        /// <summary>
        /// Shared by all concurrent downloads: it is created by the first download and released
        /// once the dictionary becomes empty.
        /// </summary>
        private ISubscription<CancelWorkflowFileDownloadMessage> _cancelWorkflowFileDownloadMessageSubscription;

        private ISyncWorkflowFileService _syncWorkflowFileService;

        private IWorkflowFileMessaging _workflowFileMessaging;

        /// <summary>
        /// Sets up dependencies, registers a cancellation source for the job, then returns while
        /// the download runs on the thread pool.
        /// </summary>
        public override bool OnStartJob(JobParameters jobParameters)
        {
            InitializeIfRequired();

            _logger.Info($"JobId=[{jobParameters.JobId}] OnStartJob");

            var jobStarted = true;

            try
            {
                _analytics.TrackEvent(AnalyticsEventSyncTaskStarted);

                var syncTask = jobParameters.Extras.Retrieve<WorkflowFileSyncTask>(WorkflowFileSyncTaskBundleIdentifier);

                var cancellationTokenSource = new CancellationTokenSource();

                lock (_lockObj)
                {
                    // Add throws if the job id is already tracked. The catch below then logs the
                    // failure and returns false, so no second download starts.
                    _cancellationTokens.Add(jobParameters.JobId, new Tuple<WorkflowFileSyncTask, CancellationTokenSource>(syncTask, cancellationTokenSource));
                }

                // Asynchronously download the workflow file, do not wait for this call to finish to complete the OnStart method
                var task = Task.Run(async () =>
                {
                    await ProcessWorkflowFileDownload(jobParameters, syncTask, cancellationTokenSource.Token);
                }, cancellationTokenSource.Token);

            }
            catch (Exception e)
            {
                _logger.Error($"JobId=[{jobParameters.JobId}] - Exception starting job", e);
                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);

                jobStarted = false;
            }

            // True tells the scheduler that work continues elsewhere until JobFinished is called.
            // False after an exception means nothing is running.
            return jobStarted;
        }

        /// <summary>
        /// Only signals cancellation. The running download's finally block does the cleanup and
        /// calls JobFinished.
        /// </summary>
        public override bool OnStopJob(JobParameters jobParameters)
        {
            _logger.Info($"JobId=[{jobParameters.JobId}] OnStopJob");

            lock (_lockObj)
            {
                if (_cancellationTokens.ContainsKey(jobParameters.JobId))
                {
                    _cancellationTokens[jobParameters.JobId].Item2.Cancel();
                }
            }

            // Return true to indicate to the JobManager whether you'd like to reschedule this job based on the retry criteria provided at job creation-time.
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The dictionary is null when OnStartJob never ran, because only
                // InitializeIfRequired creates it.
                if(_cancellationTokens != null)
                {
                    foreach (var key in _cancellationTokens.Keys)
                    {
                        _cancellationTokens[key].Item2.Cancel();
                    }
                }
            }

            base.Dispose(disposing);
        }

        #region Download Workflow File

        /// <summary>
        /// The app initializer runs before any Resolve call, and all of it happens under the lock
        /// so that concurrent starts cannot initialize twice.
        /// </summary>
        private void InitializeIfRequired()
        {
            lock (_lockObj)
            {
                if (!_isInitialized)
                {
                    SyncQueueServiceAppInitializer.InitializeAppIfRequired(ApplicationContext);

                    _storageProvider = App.Container.Resolve<IStorageProvider<string>>();
                    _logger = App.Container.Resolve<ILogger>();
                    _dataConverter = App.Container.Resolve<IDataConverter>();
                    _analytics = App.Container.Resolve<IAnalytics>();
                    _workflowFileSyncTaskRepository = App.Container.Resolve<IWorkflowFileSyncTaskRepository>();
                    _workflowFilesApi = App.Container.Resolve<IWorkflowFilesApi>();
                    _eventMessenger = App.Container.Resolve<IEventMessenger>();
                    _syncWorkflowFileService = App.Container.Resolve<ISyncWorkflowFileService>(); ;
                    _workflowFileMessaging = App.Container.Resolve<IWorkflowFileMessaging>();

                    _cancellationTokens = new ConcurrentDictionary<int, Tuple<WorkflowFileSyncTask, CancellationTokenSource>>();

                    _isInitialized = true;
                }
            }
        }

        /// <summary>
        /// Uses the API's result rather than exceptions to decide the outcome. Success with a true
        /// result, or a cancelled operation, counts as handled. Anything else cancels the file sync
        /// and publishes the error.
        /// </summary>
        private async Task ProcessWorkflowFileDownload(JobParameters jobParameters, WorkflowFileSyncTask syncTask, CancellationToken cancellationToken)
        {
            try
            {
                _logger.Info($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessWorkflowFileDownload - starting");

                lock (_lockObj)
                {
                    // Subscribe only once, however many downloads are running at the same time.
                    if (_cancelWorkflowFileDownloadMessageSubscription == null)
                    {
                        _cancelWorkflowFileDownloadMessageSubscription = _eventMessenger.Subscribe<CancelWorkflowFileDownloadMessage>(CancelWorkflowFileDownloadSyncTask);
                    }
                }

                var downloadFileApiResult = await _workflowFilesApi.DownloadFileAsync(syncTask.JobId, syncTask.VersionId, cancellationToken);

                // Cancellation during the await surfaces here as OperationCanceledException. The
                // catch logs it as a failure and skips CancelAsync.
                cancellationToken.ThrowIfCancellationRequested();

                var downloadWasHandled = false;

                // For example, a Success status with a false result falls through to the unhandled
                // branch below.
                if (downloadFileApiResult.Status == Core.WebApi.ApiResultStatus.Success && downloadFileApiResult.Result)
                {
                    _logger.Info($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessWorkflowFileDownload - Download completed, file ready for processing");
                    downloadWasHandled = true;
                }
                else if (downloadFileApiResult.Exception != null && downloadFileApiResult.Exception is OperationCanceledException)
                {
                    _logger.Info($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessWorkflowFileDownload - Cancelled");
                    downloadWasHandled = true;
                }

                if (!downloadWasHandled)
                {
                    _logger.Error($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessWorkflowFileDownload - Failed and WILL NOT be retried");

                    // The published exception may be null when the API returned a non-success
                    // status without one.
                    await _syncWorkflowFileService.CancelAsync(syncTask.JobId, syncTask.VersionId);
                    _workflowFileMessaging.PublishDownloadException(syncTask.JobId, syncTask.VersionId, downloadFileApiResult.Exception);
                    _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"SyncTaskId=[{syncTask.SyncTaskId}] JobId=[{jobParameters.JobId}] - ProcessWorkflowFileDownload - Failed with exception and WILL NOT be retried: {e.Message}", e);
                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
            }
            finally
            {
                // Remove SyncTask
                await _workflowFileSyncTaskRepository.Delete(syncTask.SyncTaskId);

                // Removing the entry before checking Any() lets the last finishing download
                // unsubscribe.
                lock (_lockObj)
                {
                    if (_cancellationTokens.ContainsKey(jobParameters.JobId))
                    {
                        _cancellationTokens[jobParameters.JobId].Item2.Dispose();
                        _cancellationTokens.Remove(jobParameters.JobId);
                    }

                    if (_cancelWorkflowFileDownloadMessageSubscription != null && !_cancellationTokens.Any())
                    {
                        _eventMessenger.Unsubscribe(_cancelWorkflowFileDownloadMessageSubscription);
                        _cancelWorkflowFileDownloadMessageSubscription = null;
                    }
                }

                // False means the scheduler does not reschedule, whatever the outcome.
                JobFinished(jobParameters, false);
            }
        }

        /// <summary>
        /// The message id is parsed as an int and matched against the job ids. A non-numeric id
        /// makes int.Parse throw, and unknown ids are ignored.
        /// </summary>
        private void CancelWorkflowFileDownloadSyncTask(CancelWorkflowFileDownloadMessage cancelWorkflowFileDownloadMessage)
        {
            var platformSyncTaskId = int.Parse(cancelWorkflowFileDownloadMessage.PlatformSyncQueueRequestId);

            if (_cancellationTokens.ContainsKey(platformSyncTaskId))
            {
                _cancellationTokens[platformSyncTaskId].Item2.Cancel();
            }
        }

        #endregion
    }
}
