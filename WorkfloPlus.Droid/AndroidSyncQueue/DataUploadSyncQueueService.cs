/*
 * Android job service that uploads queued data sync tasks in the background. OnStartJob resolves
 * its dependencies from the app container once, registers a cancellation source under the job id
 * and starts ProcessJsonSyncTasks on a thread-pool task; OnStopJob and Dispose cancel those
 * sources. ProcessJsonSyncTasks activates pending tasks under a shared semaphore and uploads them
 * one by one through DataUploadSyncQueueProcessor. It records each outcome in the repository, and
 * on exit reverts unprocessed tasks to Pending and queues a new job if pending work remains.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Cyriro.Mobile.Services.Support.Http.Request;
using Autofac;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Services.Support.Sync;
using MoreLinq;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Droid.Sync;

namespace WorkfloPlus.AndroidSyncQueue
{
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class DataUploadSyncQueueService : JobService
    {
        private const string AnalyticsEventSyncTaskSuccessful = "SyncTask Successful";
        private const string AnalyticsEventSyncTaskFailed = "SyncTask Failed";

        /// <summary>
        /// Static, so only one job across every instance of this service runs the activation query
        /// at a time.
        /// </summary>
        private static readonly SemaphoreSlim _lockAsync = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Static lock guarding one-time initialization and every access to _cancellationTokens.
        /// </summary>
        private static readonly object _lockObj = new object();

        private bool _isInitialized;
        private IHttpRequestBuilder _httpRequestBuilder;
        private IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;
        private ILogger _logger;
        private IAnalytics _analytics;

        /// <summary>
        /// Cancellation sources keyed by JobId; added in OnStartJob, then disposed and removed in
        /// the finally block of ProcessJsonSyncTasks.
        /// </summary>
        IDictionary<int, CancellationTokenSource> _cancellationTokens;
        IPostDataSyncTaskRepository _postDataSyncTaskRepository;
        IAppState _appState;
        IPlatformSyncQueue _platformSyncQueue;

        /// <summary>
        /// Returning true tells Android the work continues on another thread, so the job stays
        /// active until ProcessJsonSyncTasks calls JobFinished. A JobId already in the dictionary
        /// makes Add throw; that is caught here and reported as a failed start by returning false.
        /// </summary>
        public override bool OnStartJob(JobParameters jobParameters)
        {
            InitializeIfRequired();

            _logger.Info($"JobId=[{jobParameters.JobId}] OnStartJob");

            var result = true;

            try
            {
                var cts = new CancellationTokenSource();
                lock (_lockObj)
                {
                    _cancellationTokens.Add(jobParameters.JobId, cts);
                }
                // Not awaited; the same token goes to Task.Run and into the processing loop, so a
                // stop request can end the work between tasks.
                Task.Run(async () => await ProcessJsonSyncTasks(jobParameters, cts.Token), cts.Token);
            }
            catch (Exception e)
            {
                _logger.Error($"JobId=[{jobParameters.JobId}] - Exception starting job", e);
                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                result = false;
            }

            return result;
        }

        public override bool OnStopJob(JobParameters jobParameters)
        {
            _logger.Info($"JobId=[{jobParameters.JobId}] OnStopJob");

            lock (_lockObj)
            {
                if (_cancellationTokens.ContainsKey(jobParameters.JobId))
                {
                    _cancellationTokens[jobParameters.JobId].Cancel();
                }
            }

            // False asks Android not to reschedule; ProcessJsonSyncTasks queues a new job itself
            // when pending tasks remain.
            return false;
        }

        /// <summary>
        /// Cancels every outstanding job of this instance so each processing loop stops at its next
        /// cancellation check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _cancellationTokens != null)
            {
                foreach (var k in _cancellationTokens.Keys)
                {
                    _cancellationTokens[k].Cancel();
                }
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Runs its body once per service instance; the app is initialized before any Resolve call
        /// on App.Container.
        /// </summary>
        private void InitializeIfRequired()
        {
            lock (_lockObj)
            {
                if (!_isInitialized)
                {
                    SyncQueueServiceAppInitializer.InitializeAppIfRequired(ApplicationContext);
                    _httpRequestBuilder = App.Container.Resolve<IHttpRequestBuilder>();
                    _authenticatedApiRequestHandler = App.Container.Resolve<IAuthenticatedApiRequestHandler>();
                    _logger = App.Container.Resolve<ILogger>();
                    _analytics = App.Container.Resolve<IAnalytics>();
                    _postDataSyncTaskRepository = App.Container.Resolve<IPostDataSyncTaskRepository>();
                    _appState = App.Container.Resolve<IAppState>();
                    _platformSyncQueue = App.Container.Resolve<IPlatformSyncQueue>();

                    _cancellationTokens = new ConcurrentDictionary<int, CancellationTokenSource>();

                    _isInitialized = true;
                }
            }
        }

        private async Task ProcessJsonSyncTasks(JobParameters jobParameters, CancellationToken cancellationToken)
        {
            IList<PostDataSyncTask> syncTasksToProcess = null;
            try
            {
                try
                {
                    // Only the activation call is held under the semaphore; the uploads themselves
                    // run outside it.
                    await _lockAsync.WaitAsync();

                    // Get all tasks to process
                    syncTasksToProcess = await _postDataSyncTaskRepository.ActivatePendingSyncTasksForProcessingAsync();
                }
                finally
                {
                    _lockAsync.Release();
                }

                var countSyncTasksToProcess = syncTasksToProcess?.Count ?? 0;
                _logger.Info($"JobId=[{jobParameters.JobId}] found {countSyncTasksToProcess} sync tasks to process");

                if (countSyncTasksToProcess > 0)
                {
                    var dataUploadSyncQueueProcessor = new DataUploadSyncQueueProcessor(_httpRequestBuilder, _authenticatedApiRequestHandler, _logger, _appState);

                    // Each pass reads index 0 and removes it after handling, so the list shrinks
                    // as it goes and at any exit holds only the tasks not yet finished. For
                    // example, with 3 tasks and cancellation detected at the top of the second
                    // pass, 2 tasks remain and both are reverted to Pending in the finally block.
                    for (var i = 0; i < countSyncTasksToProcess; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        _logger.Info($"JobId=[{jobParameters.JobId}] - Processing pending sync task {i + 1} of {countSyncTasksToProcess}");

                        var pendingSyncTask = syncTasksToProcess[0];

                        var uploadSyncQueueProcessorResult = await dataUploadSyncQueueProcessor.ProcessJsonSyncTask(jobParameters, pendingSyncTask, cancellationToken);

                        // Success and FailedNoRetry both delete the task; FailedShouldRetry marks
                        // it Failed; FailedShouldRetryNow puts it back to Pending. Any other
                        // result leaves the stored status as it is.
                        switch (uploadSyncQueueProcessorResult)
                        {
                            case SyncQueueServiceResult.Success:
                                await _postDataSyncTaskRepository.Delete(pendingSyncTask.SyncTaskId);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskSuccessful);
                                break;
                            case SyncQueueServiceResult.FailedShouldRetry:
                                await _postDataSyncTaskRepository.UpdateSyncTaskStatusAsync(pendingSyncTask.SyncTaskId, SyncTaskStatus.Failed);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                break;
                            case SyncQueueServiceResult.FailedNoRetry:
                                await _postDataSyncTaskRepository.Delete(pendingSyncTask.SyncTaskId);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                break;
                            case SyncQueueServiceResult.FailedShouldRetryNow:
                                await _postDataSyncTaskRepository.UpdateSyncTaskStatusAsync(pendingSyncTask.SyncTaskId, SyncTaskStatus.Pending);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                break;
                            default:
                                break;
                        }

                        // Remove from list
                        syncTasksToProcess.RemoveAt(0);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info($"JobId=[{jobParameters.JobId}] cancelled");
            }
            finally
            {
                // needsReschedule is false; further work is scheduled through _platformSyncQueue
                // below instead.
                JobFinished(jobParameters, false);

                // Free up memory
                lock (_lockObj)
                {
                    // The source is disposed here rather than in OnStopJob, after the work has
                    // finished with its token.
                    _cancellationTokens[jobParameters.JobId].Dispose();
                    _cancellationTokens.Remove(jobParameters.JobId);
                }

                // Set back to pending if not finished
                if (syncTasksToProcess != null)
                {
                    foreach (var syncTask in syncTasksToProcess)
                    {
                        _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{syncTask.SyncTaskId}] " +
                            $"TaskType= [{syncTask.SyncTaskType}] ArtifactId [{syncTask.ArtifactId}] - Reverting status to pending ");
                        await _postDataSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.Pending);
                    }
                }

                // Checked after the revert loop, so reverted tasks and FailedShouldRetryNow tasks
                // count toward requeueing.
                var hasRemainingTasks = await _postDataSyncTaskRepository.HasPendingSyncTasksAsync();

                if (hasRemainingTasks)
                {
                    var platformJobId = await _platformSyncQueue.QueueDataUploadSyncQueueServiceAsync();
                    _logger.Info($"JobId=[{jobParameters.JobId}] - Finished, requeued PlatformJobId=[{platformJobId}] to proccess additional pending sync tasks");
                }
                else
                {
                    _logger.Info($"JobId=[{jobParameters.JobId}] - Finished, no pending sync tasks remaining");
                }
            }
        }
    }
}
