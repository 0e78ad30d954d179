/*
 * Retries failed data-upload sync tasks as an Android job service. OnStartJob resolves shared
 * dependencies once from the app container, registers a cancellation source under the job id, and
 * runs ProcessJsonSyncTasks in the background. That method resets stalled tasks to Failed under a
 * static async lock, activates the failed tasks, and sends each one through
 * DataUploadSyncQueueProcessor. A task is deleted on success or on a no-retry failure, and marked
 * Failed on a retryable failure. OnStopJob and Dispose cancel the sources, and the final cleanup
 * reports the job finished, drops its source and reverts unprocessed tasks to Failed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Autofac;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Services.Support.Http.Request;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Droid.Sync;

namespace WorkfloPlus.AndroidSyncQueue
{
    [Service(Permission = "android.permission.BIND_JOB_SERVICE", Exported = true)]
    public class DataUploadSyncQueueRetryService : JobService
    {
        private const string AnalyticsEventSyncTaskSuccessful = "SyncTask Successful";
        private const string AnalyticsEventSyncTaskFailed = "SyncTask Failed";
        /// <summary>
        /// Static, so one job at a time across all service instances runs the stalled-task reset
        /// and activation step.
        /// </summary>
        private static readonly SemaphoreSlim _lockAsync = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards one-time initialization and every read or change of _cancellationTokens.
        /// </summary>
        private static readonly object _lockObj = new Object();
        private bool _isInitialized;
        private IHttpRequestBuilder _httpRequestBuilder;
        private IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;
        private ILogger _logger;
        private IAnalytics _analytics;
        /// <summary>
        /// Maps a job id to the cancellation source of its running ProcessJsonSyncTasks call; the
        /// entry is removed when that call ends.
        /// </summary>
        private IDictionary<int, CancellationTokenSource> _cancellationTokens;
        private IPostDataSyncTaskRepository _postDataSyncTaskRepository;
        private IAppState _appState;

        public override bool OnStartJob(JobParameters jobParameters)
        {
            InitializeIfRequired();
            _logger.Info($"JobId=[{jobParameters.JobId}] OnStartJob");

            var result = true;

            try
            {
                var cancellationTokenSource = new CancellationTokenSource();

                lock (_lockObj)
                {
                    // Add throws if this job id is still registered; the catch below then logs it
                    // and returns false.
                    _cancellationTokens.Add(jobParameters.JobId, cancellationTokenSource);
                }

                // Not awaited; returning true tells Android the work goes on elsewhere until
                // JobFinished is called.
                Task.Run(async () => await ProcessJsonSyncTasks(jobParameters, cancellationTokenSource.Token), cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                _logger.Error($"JobId=[{jobParameters.JobId}] - Exception starting job", ex);
                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                result = false;
            }

            // False tells the system there is no ongoing work for this job.
            return result;
        }

        public override bool OnStopJob(JobParameters jobParameters)
        {
            _logger.Info($"JobId=[{jobParameters.JobId}] OnStopJob");

            lock (_lockObj)
            {
                // The job may have already finished and removed its entry, so cancelling is
                // skipped then.
                if (_cancellationTokens.ContainsKey(jobParameters.JobId))
                {
                    _cancellationTokens[jobParameters.JobId].Cancel();
                }
            }

            // Returning true asks the system to reschedule the job after it is stopped.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _cancellationTokens != null)
            {
                // Cancels every job still running so its loop stops at the next cancellation
                // check.
                foreach (var key in _cancellationTokens.Keys)
                {
                    _cancellationTokens[key].Cancel();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeIfRequired()
        {
            lock (_lockObj)
            {
                if (!_isInitialized)
                {
                    // Sets up the app and its container when the service starts without the app
                    // already running, so the Resolve calls below can succeed.
                    SyncQueueServiceAppInitializer.InitializeAppIfRequired(ApplicationContext);

                    _httpRequestBuilder = App.Container.Resolve<IHttpRequestBuilder>();
                    _authenticatedApiRequestHandler = App.Container.Resolve<IAuthenticatedApiRequestHandler>();
                    _logger = App.Container.Resolve<ILogger>();
                    _analytics = App.Container.Resolve<IAnalytics>();
                    _postDataSyncTaskRepository = App.Container.Resolve<IPostDataSyncTaskRepository>();
                    _appState = App.Container.Resolve<IAppState>();

                    // Created here, so _cancellationTokens stays null until the first OnStartJob.
                    _cancellationTokens = new ConcurrentDictionary<int, CancellationTokenSource>();

                    _isInitialized = true;
                }
            }
        }

        private async Task ProcessJsonSyncTasks(JobParameters jobParameters, CancellationToken cancellationToken)
        {
            IList<PostDataSyncTask> syncTasks = null;

            try
            {
                try
                {
                    await _lockAsync.WaitAsync();

                    // Active tasks that previously failed are treated as stalled and set back to
                    // Failed, so the activation call below can pick them up again.
                    var staleSyncTasks = await _postDataSyncTaskRepository.GetActiveSyncTasksThatHavePreviouslyFailedAsync();

                    var staleSyncTaskCount = staleSyncTasks.Count();

                    if (staleSyncTaskCount > 0)
                    {
                        _logger.Info($"Found {staleSyncTaskCount} stalled sync tasks");

                        foreach (var syncTask in staleSyncTasks)
                        {
                            _logger.Info($"Resetting stalled SyncTaskId=[{syncTask.SyncTaskId}] status to failed");

                            await _postDataSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.Failed);
                        }
                    }

                    // The lock is released in the finally even if a repository call throws, so
                    // later jobs are not blocked.
                    syncTasks = await _postDataSyncTaskRepository.ActivateFailedSyncTasksForProcessingAsync();
                }
                finally
                { _lockAsync.Release(); }

                // A null result counts as zero tasks.
                var count = syncTasks?.Count ?? 0;

                _logger.Info($"JobId=[{jobParameters.JobId}] found {count} failed sync tasks to retry");

                if (count > 0)
                {
                    var dataUploadSyncQueueProcessor = new DataUploadSyncQueueProcessor(_httpRequestBuilder, _authenticatedApiRequestHandler, _logger, _appState);

                    // Each pass handles index 0 and then removes it, so the list only holds
                    // unprocessed tasks. For example, if count is 3 and cancellation comes after
                    // the first task, two remain for the finally block to revert.
                    for (var i = 0; i < count; i++)
                    {
                        // Checked before each task; cancellation throws
                        // OperationCanceledException, which is caught below.
                        cancellationToken.ThrowIfCancellationRequested();

                        _logger.Info($"JobId=[{jobParameters.JobId}] - Processing failed sync task {i + 1} of {count}");

                        var syncTask = syncTasks[0];

                        var processJsonSyncTaskResult = await dataUploadSyncQueueProcessor.ProcessJsonSyncTask(jobParameters, syncTask, cancellationToken);

                        switch (processJsonSyncTaskResult)
                        {
                            case SyncQueueServiceResult.Success:
                                await _postDataSyncTaskRepository.Delete(syncTask.SyncTaskId);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskSuccessful);
                                break;
                            case SyncQueueServiceResult.FailedShouldRetry:
                                await _postDataSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.Failed);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                break;
                            case SyncQueueServiceResult.FailedNoRetry:
                                await _postDataSyncTaskRepository.Delete(syncTask.SyncTaskId);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                break;
                            // Any other result leaves the stored status as it is, but the task is
                            // still removed from the list below.
                            default:
                                break;
                        }

                        syncTasks.RemoveAt(0);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info($"JobId=[{jobParameters.JobId}] cancelled");
            }
            finally
            {
                // False means the job does not ask to be rescheduled; this runs whether the loop
                // finished, was cancelled or threw.
                JobFinished(jobParameters, false);

                lock (_lockObj)
                {
                    // The source is disposed and removed, so the same job id can be registered
                    // again.
                    _cancellationTokens[jobParameters.JobId].Dispose();
                    _cancellationTokens.Remove(jobParameters.JobId);
                }

                // syncTasks is null if something failed before activation, and nothing is reverted
                // then.
                if (syncTasks != null)
                {
                    foreach (var syncTask in syncTasks)
                    {
                        _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] TaskType=[{syncTask.SyncTaskType}] ArtifactId=[{syncTask.ArtifactId}] - Reverting status to failed ");
                        // Tasks left in the list were activated but not handled, so they go back
                        // to Failed for a later retry.
                        await _postDataSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.Failed);
                    }
                }
            }
        }
    }
}
