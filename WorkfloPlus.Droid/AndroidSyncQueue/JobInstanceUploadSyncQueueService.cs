/*
 * Runs as an Android JobService that works through a local queue of job-instance sync tasks in the
 * background. OnStartJob resolves dependencies from the app container on first use, registers a
 * cancellation source under the platform job id, and starts ProcessJsonSyncTasks on the thread
 * pool without awaiting it. ProcessJsonSyncTasks activates the pending tasks under a process-wide
 * async lock, passes each one to JobInstanceUploadSyncQueueProcessor, and then deletes the task or
 * changes its status depending on the result. At the end it reverts unhandled tasks to Pending and
 * schedules another platform job if pending work remains; otherwise it publishes a finished
 * message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Autofac;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Sync;
using MoreLinq;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders;

namespace WorkfloPlus.AndroidSyncQueue
{
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class JobInstanceUploadSyncQueueService : JobService
    {
        /// <summary>
        /// Static, so it is shared by every instance of the service; only the activation call is
        /// done under it, so processing of activated batches can overlap.
        /// </summary>
        private static readonly SemaphoreSlim _lockAsync = new SemaphoreSlim(initialCount: 1, maxCount: 1);
        /// <summary>
        /// Static monitor guarding first-time initialization and every access to the cancellation
        /// token map.
        /// </summary>
        private static readonly object _lockObj = new object();

        private const string AnalyticsEventSyncTaskSuccessful = "SyncTask Successful";
        private const string AnalyticsEventSyncTaskFailed = "SyncTask Failed";

        private bool _isInitialized;

        private IHttpRequestBuilder _httpRequestBuilder;
        private IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;
        private ILogger _logger;
        private IAnalytics _analytics;
        private IJobInstanceRepository _jobInstanceRepository;
        private IJobInstanceStepRepository _jobInstanceStepRepository;
        private IJobInstanceSyncTaskRepository _jobInstanceSyncTaskRepository;
        private IChildStepRepository _childStepRepository;
        private IJobModelBuilder _jobModelBuilder;
        /// <summary>
        /// Maps platform job id to its cancellation source; OnStartJob adds the entry and
        /// ProcessJsonSyncTasks disposes and removes it when the run ends.
        /// </summary>
        private IDictionary<int, CancellationTokenSource> _cancellationTokens;
        private IEventMessenger _eventMessenger;
        private IAppState _appState;
        private IPlatformSyncQueue _platformSyncQueue;

        public override bool OnStartJob(JobParameters jobParameters)
        {
            // All dependency fields are null until this runs, so it must come before the logger is
            // used.
            InitializeIfRequired();

            _logger.Info($"JobId=[{jobParameters.JobId}] OnStartJob");
            var taskResult = true;

            try
            {
                var cancellationTokenSource = new CancellationTokenSource();

                lock (_lockObj)
                {
                    // If the same job id is still registered, Add throws; the catch below then
                    // logs it and returns false.
                    _cancellationTokens.Add(jobParameters.JobId, cancellationTokenSource);
                }

                // Not awaited, so OnStartJob returns at once; the token given to Task.Run only
                // stops the delegate from starting if cancellation has already been requested.
                Task.Run(async () => { await ProcessJsonSyncTasks(jobParameters, cancellationTokenSource.Token).ConfigureAwait(false); }, cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                _logger.Error($"JobId=[{jobParameters.JobId}] - Exception starting job", ex);
                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                taskResult = false;
            }

            // True tells the platform that work continues on the background task and will end with
            // JobFinished; false means nothing was started.
            return taskResult;
        }

        public override bool OnStopJob(JobParameters jobParameters)
        {
            _logger.Info($"JobId=[{jobParameters.JobId}] OnStopJob");

            lock (_lockObj)
            {
                if (_cancellationTokens.ContainsKey(jobParameters.JobId))
                {
                    // Cancellation is seen by ProcessJsonSyncTasks before each task and inside the
                    // processor; the entry stays until that method removes it.
                    _cancellationTokens[jobParameters.JobId].Cancel();
                }
            }

            //    Return true if work should be rescheduled.
            return false;
        }

        /// <summary>
        /// Cancels each outstanding run; disposing the sources is left to ProcessJsonSyncTasks as
        /// each run ends.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _cancellationTokens != null)
            {
                foreach (var jobId in _cancellationTokens.Keys)
                {
                    _cancellationTokens[jobId].Cancel();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs the app bootstrap first so that App.Container is ready, then resolves and caches
        /// each dependency once per service instance.
        /// </summary>
        private void InitializeIfRequired()
        {
            lock (_lockObj)
            {
                if (!_isInitialized)
                {
                    SyncQueueServiceAppInitializer.InitializeAppIfRequired(this.ApplicationContext);
                    _httpRequestBuilder = App.Container.Resolve<IHttpRequestBuilder>();
                    _authenticatedApiRequestHandler = App.Container.Resolve<IAuthenticatedApiRequestHandler>();
                    _logger = App.Container.Resolve<ILogger>();
                    _analytics = App.Container.Resolve<IAnalytics>();
                    _jobInstanceRepository = App.Container.Resolve<IJobInstanceRepository>();
                    _jobInstanceStepRepository = App.Container.Resolve<IJobInstanceStepRepository>();
                    _jobInstanceSyncTaskRepository = App.Container.Resolve<IJobInstanceSyncTaskRepository>();
                    _childStepRepository = App.Container.Resolve<IChildStepRepository>();
                    _eventMessenger = App.Container.Resolve<IEventMessenger>();
                    _jobModelBuilder = App.Container.Resolve<IJobModelBuilder>();
                    _appState = App.Container.Resolve<IAppState>();
                    _platformSyncQueue = App.Container.Resolve<IPlatformSyncQueue>();

                    _cancellationTokens = new ConcurrentDictionary<int, CancellationTokenSource>();

                    _isInitialized = true;
                }
            }
        }

        private async Task ProcessJsonSyncTasks(JobParameters jobParameters, CancellationToken cancellationToken)
        {
            // Declared outside the try so any tasks still in the list after a cancel or an error
            // can be reverted to Pending after the catch blocks.
            IList<JobInstanceSyncTask> pendingSyncTasks = null;
            // Holds a non-cancellation exception until cleanup and requeueing have run, then it is
            // rethrown at the end.
            object throwObj = null;

            try
            {
                await _lockAsync.WaitAsync().ConfigureAwait(false);

                try
                {
                    // Only this call is done under the lock, so two concurrent jobs never activate
                    // pending tasks at the same moment.
                    pendingSyncTasks = await _jobInstanceSyncTaskRepository.ActivatePendingSyncTasksForProcessingAsync().ConfigureAwait(false);
                }
                finally
                {
                    _lockAsync.Release();
                }

                // A null result counts as zero tasks.
                var syncTaskCount = pendingSyncTasks?.Count ?? 0;

                _logger.Info($"JobId=[{jobParameters.JobId}] found {syncTaskCount} sync tasks to process");

                if (syncTaskCount > 0)
                {
                    var processor = new JobInstanceUploadSyncQueueProcessor(_httpRequestBuilder, _authenticatedApiRequestHandler, _logger, _jobInstanceRepository, _jobInstanceStepRepository, _childStepRepository, _jobModelBuilder, _eventMessenger, _appState);

                    // The counter only drives the loop and the log; each pass takes the head of
                    // the list and removes it once handled, so the list always holds just the
                    // unhandled tasks. With 3 tasks and a cancel after the first, 2 remain and are
                    // reverted below.
                    for (var i = 0; i < syncTaskCount; i++)
                    {
                        // Throws OperationCanceledException, caught below, so a stop request takes
                        // effect between tasks.
                        cancellationToken.ThrowIfCancellationRequested();

                        _logger.Info($"JobId=[{jobParameters.JobId}] - Processing pending sync task {i + 1} of {syncTaskCount}");

                        var syncTask = pendingSyncTasks[0];
                        // Success and FailedNoRetry delete the task, FailedShouldRetry parks it as
                        // WaitingToRetryLater, and FailedShouldRetryNow sets it back to Pending so
                        // the pending check at the end schedules another job. If the processor
                        // throws, the task stays at the head of the list and is reverted.
                        switch (await processor.ProcessJsonSyncTask(jobParameters, syncTask, cancellationToken).ConfigureAwait(false))
                        {
                            case SyncQueueServiceResult.Success:
                                await _jobInstanceSyncTaskRepository.Delete(syncTask.SyncTaskId).ConfigureAwait(false);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskSuccessful);
                                break;
                            case SyncQueueServiceResult.FailedShouldRetry:
                                await _jobInstanceSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.WaitingToRetryLater).ConfigureAwait(false);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                break;
                            case SyncQueueServiceResult.FailedNoRetry:
                                await _jobInstanceSyncTaskRepository.Delete(syncTask.SyncTaskId).ConfigureAwait(false);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                break;
                            case SyncQueueServiceResult.FailedShouldRetryNow:
                                await _jobInstanceSyncTaskRepository.UpdateSyncTaskStatusAsync(syncTask.SyncTaskId, SyncTaskStatus.Pending).ConfigureAwait(false);
                                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                break;
                        }

                        pendingSyncTasks.RemoveAt(0);
                        syncTask = null;
                    }

                    processor = null;
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info($"JobId=[{jobParameters.JobId}] cancelled");
            }
            catch (Exception ex)
            {
                throwObj = ex;
            }

            //  Job is complete (either successfully or due to cancelleation)
            JobFinished(jobParameters, false);

            // JobFinished is reported with no platform reschedule before this cleanup; any
            // follow-up job is queued explicitly below.
            lock (_lockObj)
            {
                // After this, OnStopJob for this id finds no entry and does nothing.
                _cancellationTokens[jobParameters.JobId].Dispose();
                _cancellationTokens.Remove(jobParameters.JobId);
            }

            //  If we have pending sync tasks then revert to Pending so its picked up when the app start next or an additional job is scheduled to process them.
            if (pendingSyncTasks != null)
            {
                foreach (var pendingSyncTask in pendingSyncTasks)
                {
                    _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{pendingSyncTask.SyncTaskId}] JobInstanceId=[{pendingSyncTask.JobInstanceId}] - Reverting status to pending ");

                    // Sets tasks left by a cancel or an exception back to Pending so the next job
                    // or app start picks them up.
                    await _jobInstanceSyncTaskRepository.UpdateSyncTaskStatusAsync(pendingSyncTask.SyncTaskId, SyncTaskStatus.Pending).ConfigureAwait(false);
                }
            }

            // Counts every pending task, including ones reset to Pending above or by
            // FailedShouldRetryNow, and if there are any a new platform job is queued instead of
            // the finished message.
            if (await _jobInstanceSyncTaskRepository.HasPendingSyncTasksAsync().ConfigureAwait(false))
            {
                var platformJobId = await _platformSyncQueue.QueueJobInstanceUploadSyncQueueServiceAsync().ConfigureAwait(false);
                _logger.Info($"JobId=[{jobParameters.JobId}] - Finished, requeued PlatformJobId=[{platformJobId}] to proccess additional pending sync tasks");
            }
            else
            {
                _logger.Info($"JobId=[{jobParameters.JobId}] - Finished, no pending sync tasks remaining");
                _eventMessenger.Publish(new SyncUploadMessage
                {
                    MessageType = SyncUploadMessageType.Finished
                });
            }

            // The exception is rethrown only after the job is finished, tokens are cleaned up and
            // tasks are reverted; it faults the Task.Run task, which OnStartJob does not await.
            if (throwObj != null)
            {
                if (throwObj is Exception exception)
                {
                    // Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
                    ExceptionDispatchInfo.Capture(exception).Throw();
                }
                else
                {
                    throw (Exception)throwObj;
                }
            }
        }
    }
}
