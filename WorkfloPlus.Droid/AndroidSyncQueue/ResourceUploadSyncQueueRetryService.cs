/*
 * Retries failed resource uploads as an Android background job. OnStartJob resolves dependencies
 * from the app container once per service instance, registers a cancellation source under the job
 * id and starts the processing on a thread-pool task. ProcessResourceUploadSyncTasks holds a
 * process-wide async lock while it resets stalled active tasks to failed and then activates the
 * failed ones. It then passes each activated task to a ResourceUploadSyncQueueProcessor and
 * deletes it, marks it failed or retries it at once, depending on the result. OnStopJob and
 * Dispose cancel running work; the processing's finally block reports completion, drops the token
 * and reverts unprocessed tasks to failed.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Autofac;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Components.StorageProvider;
using System.IO;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using WorkfloPlus.Core.WebApi.Resource;
using Cyriro.Mobile.Components.Hashing;
using WorkfloPlus.Core.Services.Support;

namespace WorkfloPlus.AndroidSyncQueue
{
    /// <summary>
    /// Android requires a JobService to be protected by BIND_JOB_SERVICE so that the system job
    /// scheduler can bind to it.
    /// </summary>
    [Service(Exported = true,
        Permission = "android.permission.BIND_JOB_SERVICE")]
    public class ResourceUploadSyncQueueRetryService : JobService
    {
        /// <summary>
        /// Static, so it is shared by every instance in the process; only one job at a time can run
        /// the reset-and-activate step below.
        /// </summary>
        private static readonly SemaphoreSlim _lockAsync = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Static lock guarding lazy initialization and every access to the per-job cancellation
        /// map.
        /// </summary>
        private static readonly object _lockObj = new object();

        private const string AnalyticsEventSyncTaskSuccessful = "SyncTask Successful";
        private const string AnalyticsEventSyncTaskFailed = "SyncTask Failed";
        /// <summary>
        /// A task can get at most four attempts in a row: the first, plus three immediate retries
        /// on FailedShouldRetryNow.
        /// </summary>
        private const int MaxImmediateRetries = 3;

        private bool _isInitialized;
        private IStorageProvider<string> _storageProvider;
        private IStorageProvider<Stream> _streamStorageProvider;
        private ILogger _logger;
        private IAnalytics _analytics;
        private IResourceUploadSyncTaskRepository _resourceUploadSyncTaskRepository;
        private IResourceApi _resourceApi;
        /// <summary>
        /// Filled in OnStartJob and emptied in the processing finally block, so it holds one entry
        /// per running job.
        /// </summary>
        private IDictionary<int, CancellationTokenSource> _cancellationTokens;
        private IEventMessenger _eventMessenger;
        private IHashProvider _hashProvider;
        private IResourceLocator _resourceLocator;

        /// <summary>
        /// Returning true tells the scheduler that work continues after this method returns;
        /// JobFinished must then be called when the work ends.
        /// </summary>
        public override bool OnStartJob(JobParameters jobParameters)
        {
            InitializeIfRequired();

            _logger.Info($"JobId=[{jobParameters.JobId}] OnStartJob");
            bool result = true;
            try
            {
                var cancellationTokenSource = new CancellationTokenSource();

                lock(_lockObj)
                {
                    // Add throws for a job id that is already registered, and the catch below
                    // turns that into a false return.
                    _cancellationTokens.Add(jobParameters.JobId, cancellationTokenSource);
                }

                // Not awaited, so the callback returns at once while uploads run on the thread
                // pool; cancelling the token also stops the delegate if it has not yet started.
                Task.Run(async () =>
                {
                    await ProcessResourceUploadSyncTasks(jobParameters, cancellationTokenSource.Token);
                }, cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                _logger.Error($"JobId=[{jobParameters.JobId}] - Exception starting job", ex);
                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);

                // False tells the scheduler that no work is running for this job.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Only signals cancellation; the processing loop notices it at its next check. Returning
        /// true asks the scheduler to reschedule the job.
        /// </summary>
        public override bool OnStopJob(JobParameters jobParameters)
        {
            _logger.Info($"JobId=[{jobParameters.JobId}] OnStopJob");

            lock(_lockObj)
            {
                if (_cancellationTokens.ContainsKey(jobParameters.JobId))
                {
                    _cancellationTokens[jobParameters.JobId].Cancel();
                }
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // The map is null when OnStartJob never ran on this instance.
            if (disposing && _cancellationTokens != null)
            {
                foreach(var jobId in _cancellationTokens.Keys)
                {
                    _cancellationTokens[jobId].Cancel();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The service can start without the main app having run, so the app container is set up
        /// first; the flag keeps resolution to once per instance.
        /// </summary>
        private void InitializeIfRequired()
        {
            lock (_lockObj)
            {
                if (!_isInitialized)
                {
                    SyncQueueServiceAppInitializer.InitializeAppIfRequired(ApplicationContext);

                    _storageProvider = App.Container.Resolve<IStorageProvider<string>>();
                    _streamStorageProvider = App.Container.Resolve<IStorageProvider<Stream>>();
                    _logger = App.Container.Resolve<ILogger>();
                    _analytics = App.Container.Resolve<IAnalytics>();
                    _resourceUploadSyncTaskRepository = App.Container.Resolve<IResourceUploadSyncTaskRepository>();
                    _resourceApi = App.Container.Resolve<IResourceApi>();
                    _eventMessenger = App.Container.Resolve<IEventMessenger>();
                    _hashProvider = App.Container.Resolve<IHashProvider>();
                    _resourceLocator = App.Container.Resolve<IResourceLocator>();
                    _cancellationTokens = new System.Collections.Concurrent.ConcurrentDictionary<int, CancellationTokenSource>();

                    _isInitialized = true;
                }
            }
        }

        /// <summary>
        /// Runs in two phases: a locked status sweep, then sequential processing of the activated
        /// tasks. Whatever happens, the finally block reports completion, frees the token and
        /// returns untouched tasks to failed.
        /// </summary>
        private async Task ProcessResourceUploadSyncTasks(JobParameters jobParameters, CancellationToken cancellationToken)
        {
            IList<ResourceUploadSyncTask> failedResourceUploadSyncTasks = null;

            try
            {
                try
                {
                    try
                    {
                        // No cancellation token is passed here, so a stop request does not
                        // interrupt waiting for another job's sweep.
                        await _lockAsync.WaitAsync();

                        // Tasks can be left active after a crash or force close and would then never be retried,
                        // so any stalled resource upload sync tasks are reset to failed before processing begins

                        var stalledResourceUploadSyncTasks = await _resourceUploadSyncTaskRepository.GetActiveSyncTasksThatHavePreviouslyFailedAsync();
                        var stalledResourceUploadSyncTasksCount = stalledResourceUploadSyncTasks.Count();
                        if (stalledResourceUploadSyncTasksCount > 0)
                        {
                            _logger.Info($"Found {stalledResourceUploadSyncTasksCount} stalled sync tasks");
                            foreach (var stalledResourceUploadSyncTask in stalledResourceUploadSyncTasks)
                            {
                                _logger.Info($"Resetting stalled SyncTaskId=[{stalledResourceUploadSyncTask.SyncTaskId}] status to failed");
                                await _resourceUploadSyncTaskRepository.UpdateSyncTaskStatusAsync(stalledResourceUploadSyncTask.SyncTaskId, SyncTaskStatus.Failed);
                            }
                        }

                        // As we are running in a separate process from the main app it is possible that there are items that are ready
                        // for the sync service to process that are flagged as 'failed'.  Before we begin processing we therefore need to
                        // update all items that are flagged as failed to be 'active' so that they will be processed.
                        failedResourceUploadSyncTasks = await _resourceUploadSyncTaskRepository.ActivateFailedSyncTasksForProcessingAsync();
                    }
                    finally
                    {
                        _lockAsync.Release();
                    }

                    // A null list from the repository counts as zero tasks.
                    var failedResourceUploadSyncTasksCount = failedResourceUploadSyncTasks?.Count ?? 0;
                    _logger.Info($"JobId=[{jobParameters.JobId}] found {failedResourceUploadSyncTasksCount} failed sync tasks to retry");

                    // Check that we have failed tasks to retry
                    if (failedResourceUploadSyncTasksCount > 0)
                    {
                        var resourceUploadSyncQueueProcessor = new ResourceUploadSyncQueueProcessor(
                            _storageProvider,
                            _streamStorageProvider,
                            _logger,
                            _resourceUploadSyncTaskRepository,
                            _resourceApi,
                            _eventMessenger,
                            _hashProvider,
                            _resourceLocator);

                        var numberOfRetries = 0;

                        // Each pass always works on the head of the list and removes it at the
                        // end, so the list holds exactly the tasks not yet handled. The i-- and
                        // continue skip the removal, so the same head task is tried again.
                        for (var i = 0; i < failedResourceUploadSyncTasksCount; i++)
                        {
                            // Cancellation is checked only between tasks; a task in progress
                            // relies on the processor honouring the token.
                            cancellationToken.ThrowIfCancellationRequested();

                            _logger.Info($"JobId=[{jobParameters.JobId}] - Processing failed sync task {i + 1} of {failedResourceUploadSyncTasksCount}");

                            var task = failedResourceUploadSyncTasks.First();
                            var result = await resourceUploadSyncQueueProcessor.ProcessResourceUploadSyncTask(jobParameters, task, cancellationToken);

                            switch (result)
                            {
                                case SyncQueueServiceResult.Success:
                                    await _resourceUploadSyncTaskRepository.DeleteAsync(task.SyncTaskId);
                                    _analytics.TrackEvent(AnalyticsEventSyncTaskSuccessful);
                                    break;
                                case SyncQueueServiceResult.FailedShouldRetryNow:
                                    // Example: the first failure finds numberOfRetries at 0 and
                                    // retries. Failures with the counter at 1 and 2 retry again.
                                    // The fourth failure finds the counter at 3 and falls to the
                                    // else branch.
                                    if (numberOfRetries < MaxImmediateRetries)
                                    {
                                        _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                        i--;
                                        numberOfRetries++;
                                        continue;
                                    }
                                    else
                                    {
                                        if (numberOfRetries >= MaxImmediateRetries)
                                        {
                                            await _resourceUploadSyncTaskRepository.UpdateSyncTaskStatusAsync(task.SyncTaskId, SyncTaskStatus.Failed);
                                            _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                            // Resetting the counter here gives the following task
                                            // the full allowance of immediate retries.
                                            numberOfRetries = 0;
                                        }
                                    }
                                    break;
                                case SyncQueueServiceResult.FailedShouldRetry:
                                    // The task stays in the repository as failed, so a later run
                                    // activates it and tries again.
                                    await _resourceUploadSyncTaskRepository.UpdateSyncTaskStatusAsync(task.SyncTaskId, SyncTaskStatus.Failed);
                                    _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                    numberOfRetries = 0;
                                    break;
                                case SyncQueueServiceResult.FailedNoRetry:
                                    // The task is deleted here, so it is never retried.
                                    await _resourceUploadSyncTaskRepository.DeleteAsync(task.SyncTaskId);
                                    _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                    break;
                            }

                            // Runs for every result except an immediate retry, which keeps the
                            // task at the head for another attempt.
                            failedResourceUploadSyncTasks.RemoveAt(0);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is swallowed here. Other exceptions still run the finally block
                    // but escape the Task.Run task, which nothing awaits.
                    _logger.Info($"JobId=[{jobParameters.JobId}] cancelled");
                }
            }
            finally
            {
                // Required because OnStartJob returned true; false means this run does not ask to
                // be rescheduled.
                JobFinished(jobParameters, false);

                lock(_lockObj)
                {
                    // Disposing and removing the entry frees the job id, so a later OnStartJob for
                    // the same id can add it again.
                    _cancellationTokens[jobParameters.JobId].Dispose();
                    _cancellationTokens.Remove(jobParameters.JobId);
                }

                // After a cancel or an exception, the remaining tasks, including one stopped
                // mid-upload, were activated but never finished. Reverting them to failed lets a
                // later run pick them up again.
                if (failedResourceUploadSyncTasks != null)
                {
                    foreach (var task in failedResourceUploadSyncTasks)
                    {
                        _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{task.SyncTaskId}] JobInstanceId=[{task.JobInstanceId}] - Reverting status to failed ");
                        await _resourceUploadSyncTaskRepository.UpdateSyncTaskStatusAsync(task.SyncTaskId, SyncTaskStatus.Failed);
                    }
                }
            }
        }
    }
}
