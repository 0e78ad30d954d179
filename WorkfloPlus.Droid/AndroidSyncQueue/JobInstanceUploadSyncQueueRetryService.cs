using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Autofac;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Services.Support.Http.Request;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders;

namespace WorkfloPlus.AndroidSyncQueue
{
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class JobInstanceUploadSyncQueueRetryService : JobService
    {
        private const string AnalyticsEventSyncTaskSuccessful = "SyncTask Successful";
        private const string AnalyticsEventSyncTaskFailed = "SyncTask Failed";
        /// <summary>
        /// Number of extra immediate attempts on FailedShouldRetryNow before a task is marked
        /// failed, giving at most four tries in one run.
        /// </summary>
        private const int MaxImmediateRetries = 3;

        // Objects used to lock access
        private static readonly SemaphoreSlim _lockAsync = new SemaphoreSlim(1, 1);
        private static readonly object _lockObj = new object();

        // Members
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
        private IDictionary<int, CancellationTokenSource> _cancellationTokens;
        private IEventMessenger _eventMessenger;
        private IAppState _appState;

        /// <summary>
        /// There are various points during initialisation where the service can be instantiated multiple times concurrently to a single instance being returned
        /// (e.g. when the app has just been installed and references SQLite and SQLite initialises its own versions of SQLite and connects to it)
        /// To avoid this we want to create a single initialisation method that the methods can call which checks if initialisation is required and can be locked to protect it
        /// </summary>
        private void InitializeIfRequired()
        {
            // Shares _lockObj with the token dictionary code, so nothing touches
            // _cancellationTokens before it is created.
            lock (_lockObj)
            {
                if (!_isInitialized)
                {
                    //Init the app
                    SyncQueueServiceAppInitializer.InitializeAppIfRequired(ApplicationContext);

                    //Get access to singleton services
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

                    _cancellationTokens = new ConcurrentDictionary<int, CancellationTokenSource>();

                    // Set last, so a failure while resolving services leaves the flag false and
                    // the next call retries the whole initialisation.
                    _isInitialized = true;
                }
            }
        }

        public override bool OnStartJob(JobParameters jobParameters)
        {
            //Get access to anything we need to only access within an initialised application
            InitializeIfRequired();

            _logger.Info($"JobId=[{jobParameters.JobId}] OnStartJob");

            bool result = true;

            try
            {
                //Spawn off a task to perform our job
                var cancellationTokenSource = new CancellationTokenSource();
                lock (_lockObj)
                {
                    // Dictionary.Add throws if this JobId is already running. That exception is
                    // caught below, and OnStartJob then returns false.
                    _cancellationTokens.Add(jobParameters.JobId, cancellationTokenSource);
                }
                Task.Run(async () =>
                {
                    // The work task is not awaited. Exceptions other than cancellation escape
                    // ProcessJsonSyncTasks only after its finally block has run.
                    await ProcessJsonSyncTasks(jobParameters, cancellationTokenSource.Token);
                }, cancellationTokenSource.Token);
            }
            catch (Exception exception)
            {
                //If we failed to start we should still raise an analytic to convey this
                _logger.Error($"JobId=[{jobParameters.JobId}] - Exception starting job", exception);
                _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);

                // Returning false tells the JobScheduler that no work is pending, so JobFinished
                // is not expected for this start.
                result = false;
            }

            //We return true here as anything such as IO or Network operations cannot be performed on the main thread and block here
            //To track the completion and prevent this service being shutdown prematurely we are keeping the job alive and calling JobFinished to terminate it correctly
            return result;
        }

        public override bool OnStopJob(JobParameters jobParameters)
        {
            _logger.Info($"JobId=[{jobParameters.JobId}] OnStopJob");

            //The main work would have been done off the main thread so on stop job we do not have anything special to do/return
            lock(_lockObj)
            {
                // The entry may already be gone if processing has finished and removed it, so the
                // key is checked before Cancel.
                if (_cancellationTokens.ContainsKey(jobParameters.JobId))
                {
                    _cancellationTokens[jobParameters.JobId].Cancel();
                }
            }

            // Returning true asks the JobScheduler to reschedule the job after it is stopped, so
            // tasks reverted to failed get another attempt.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && _cancellationTokens != null)
            {
                // Only cancels here; each source is disposed and removed by the finally block of
                // its own run.
                foreach(var key in _cancellationTokens.Keys)
                {
                    _cancellationTokens[key].Cancel();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Synchronises all sync tasks
        /// </summary>
        /// <param name="jobParameters"></param>
        /// <returns></returns>
        private async Task ProcessJsonSyncTasks(JobParameters jobParameters,CancellationToken cancellationToken)
        {
            IList<JobInstanceSyncTask> jobsQueue = null;

            try
            {
                try
                {
                    //We want just this single thread to be selecting from the job repo at any one time
                    await _lockAsync.WaitAsync();

                    //Get all failed tasks
                    var failedTasks = await _jobInstanceSyncTaskRepository.GetActiveSyncTasksThatHavePreviouslyFailedAsync();

                    // A null or empty result skips the reset loop; Any is compared with true so
                    // that null counts as false.
                    if (failedTasks?.Any() == true)
                    {
                        _logger.Info($"Found {failedTasks.Count()} stalled sync tasks");
                        foreach (var task in failedTasks)
                        {
                            _logger.Info($"Resetting stalled SyncTaskId=[{task.SyncTaskId}] status to failed");
                            await _jobInstanceSyncTaskRepository.UpdateSyncTaskStatusAsync(task.SyncTaskId, SyncTaskStatus.Failed);
                        }
                    }

                    // The reset of stalled tasks must come first so they are included when failed
                    // tasks are activated here. Both steps sit inside _lockAsync so concurrent
                    // jobs cannot activate the same tasks twice.
                    jobsQueue = await _jobInstanceSyncTaskRepository.ActivateFailedSyncTasksForProcessingAsync();
                }
                finally
                {
                    // Released in finally so an exception while reading the repository cannot
                    // leave the static semaphore held and block every later job.
                    _lockAsync.Release();
                }

                // A null activation result is treated as zero tasks, and no processor is built.
                int jobCount = jobsQueue?.Count ?? 0;

                _logger.Info($"JobId=[{jobParameters.JobId}] found {jobCount} failed sync tasks to retry");

                if (jobCount > 0)
                {
                    //Create a jsonProcessor
                    JobInstanceUploadSyncQueueProcessor jsonSyncQueueProcessor = new JobInstanceUploadSyncQueueProcessor(
                        _httpRequestBuilder,
                        _authenticatedApiRequestHandler,
                        _logger,
                        _jobInstanceRepository,
                        _jobInstanceStepRepository,
                        _childStepRepository,
                        _jobModelBuilder,
                        _eventMessenger,
                        _appState);

                    var retryCount = 0;

                    //Now iterate these and push them to the api
                    for (int i = 0; i < jobCount; i++)
                    {

                        //throws an OperationCanceledException if cancelled - handled in catch
                        cancellationToken.ThrowIfCancellationRequested();

                        _logger.Info($"JobId=[{jobParameters.JobId}] - Processing failed sync task {i + 1} of {jobCount}");

                        // The task is always read from index 0 and removed only after its result
                        // is handled, so whatever remains in jobsQueue is exactly the unprocessed
                        // work that the finally block reverts to failed.
                        var currentTask = jobsQueue[0];

                        //Now upload the results and process
                        var result = await jsonSyncQueueProcessor.ProcessJsonSyncTask(jobParameters, currentTask, cancellationToken);

                        switch(result)
                        {
                            case SyncQueueServiceResult.Success:
                                    await _jobInstanceSyncTaskRepository.Delete(currentTask.SyncTaskId);
                                    _analytics.TrackEvent(AnalyticsEventSyncTaskSuccessful);
                                    break;
                            case SyncQueueServiceResult.FailedShouldRetryNow:
                                // retryCount is shared across the loop and reset only by the two
                                // paths that mark a task failed; the Success and FailedNoRetry
                                // paths leave it as it is.
                                if(retryCount < MaxImmediateRetries)
                                {
                                    _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                    // Decrementing i re-runs the same head task without removing
                                    // it, so up to three immediate retries do not count against
                                    // jobCount. The continue skips RemoveAt, which keeps the task
                                    // at index 0.
                                    i--;
                                    retryCount++;
                                    continue;
                                }
                                else
                                {
                                    await _jobInstanceSyncTaskRepository.UpdateSyncTaskStatusAsync(currentTask.SyncTaskId, SyncTaskStatus.Failed);
                                    _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                    retryCount = 0;
                                    break;
                                }
                            case SyncQueueServiceResult.FailedShouldRetry:
                                    await _jobInstanceSyncTaskRepository.UpdateSyncTaskStatusAsync(currentTask.SyncTaskId, SyncTaskStatus.Failed);
                                    _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                    retryCount = 0;
                                    break;
                            case SyncQueueServiceResult.FailedNoRetry:
                                    await _jobInstanceSyncTaskRepository.Delete(currentTask.SyncTaskId);
                                    _analytics.TrackEvent(AnalyticsEventSyncTaskFailed);
                                    break;
                        }
                        // Reached for every result except an immediate retry, so the list shrinks
                        // in step with i and index 0 always holds the next task.
                        jobsQueue.RemoveAt(0);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info($"JobId=[{jobParameters.JobId}] cancelled");
            }
            finally
            {
                //Inform the Job Manager we are finished working
                //We will not reschedule here as we want a service running indefinetly
                //Otherwise this service will run once every 15 mins to check background items which we are not using in the app
                //Another thing to note here is that once this service terminates, we "forget" about the JobId and therefore all tasks with the same Id are also canceled
                //Basically we close Job Number X but all tasks still working on this Job are forcibly closed. There may be a way to close a job gracefullly but once the job itself
                //is closed we cannot track anymore. This is why we preserve the JobId and send it with our sync tasks
                JobFinished(jobParameters, false);

                //Can safely remove the lock object
                lock (_lockObj)
                {
                    // The entry is added in OnStartJob before the work task starts, so it is
                    // present here for this JobId. Disposing happens under _lockObj so OnStopJob
                    // cannot call Cancel on a disposed source.
                    _cancellationTokens[jobParameters.JobId].Dispose();
                    _cancellationTokens.Remove(jobParameters.JobId);
                }

                //If we are in here and the list is not null it means there where still tasks to process and we must have exited for some reason (cancellation/exception/a return elsewhere)
                //In this scenario we want to revert all to a failed scenario so that we can retry them later
                if (jobsQueue != null)
                {
                    foreach (JobInstanceSyncTask task in jobsQueue)
                    {
                        _logger.Info($"JobId=[{jobParameters.JobId}] SyncTaskId=[{task.SyncTaskId}] JobInstanceId=[{task.JobInstanceId}] - Reverting status to failed ");
                        await _jobInstanceSyncTaskRepository.UpdateSyncTaskStatusAsync(task.SyncTaskId, SyncTaskStatus.Failed);
                    }
                }
            }
        }
    }
}
