/*
 * Android job service that refreshes the signed-in user's data in the background. OnStartJob
 * resolves its dependencies once, then, on a thread-pool task, loads the app state if needed,
 * initializes repositories and runs a user data sync, reporting the outcome through JobFinished;
 * OnStopJob cancels the sync in progress.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Autofac;
using Cyriro.Mobile.Application.Support.Logging;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi;

namespace WorkfloPlus.AndroidSyncQueue
{
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class RefreshUserDataSyncQueueService : Android.App.Job.JobService
    {
        private ILogger _logger;
        private IAppState _appState;
        private IRepositoryInitializerService _repositoryInitializerService;
        private ISyncController _syncController;

        private bool _isInitialized;
        /// <summary>
        /// Static, so initialization is serialized across instances even though _isInitialized is
        /// per instance.
        /// </summary>
        private static readonly object _lockObj = new object();

        public override bool OnStartJob(JobParameters @params)
        {
            InitializeIfRequired();

            _logger.Info($"JobId=[{@params.JobId}] OnStartJob");

            // Not awaited; returning true below keeps the job active until JobFinished runs in the
            // finally block.
            Task.Run(async () =>
            {
                var apiResult = ApiResultStatus.SyncFailure;
                try
                {
                    // Load is tried only when no access token is held; if it returns false the
                    // user is treated as logged out and the job ends as Ok, so it is not
                    // rescheduled.
                    if (_appState.AccessToken == null && !await _appState.Load())
                    {
                        _logger.Warn($"JobId=[{@params.JobId}] - RefreshUserDataSyncQueueService - Not logged in, skipping sync");
                        apiResult = ApiResultStatus.Ok;
                        return;
                    }

                    await _repositoryInitializerService.InitializeRepositoriesAsync();

                    _logger.Info($"JobId=[{@params.JobId}] - RefreshUserDataSyncQueueService - Starting user data sync");

                    apiResult = await _syncController.SynchronizeUserDataAsync(true);

                    if (apiResult != ApiResultStatus.Ok)
                    {
                        _logger.Error($"JobId=[{@params.JobId}] - RefreshUserDataSyncQueueService - Failed with apiResult[{apiResult}]");
                    }
                }
                catch (Exception e)
                {
                    _logger.Error($"JobId=[{@params.JobId}] - RefreshUserDataSyncQueueService - Failed with exception [{e.Message}]", e);
                    apiResult = ApiResultStatus.SyncFailure;
                }
                finally
                {
                    _logger.Info($"JobId=[{@params.JobId}] - RefreshUserDataSyncQueueService - Finished, apiResult=[{apiResult}]");
                    // needsReschedule is true for any non-Ok result or caught exception, so
                    // Android retries those runs.
                    JobFinished(@params, (apiResult != ApiResultStatus.Ok));
                }
            }).ConfigureAwait(false);

            return true;
        }

        public override bool OnStopJob(JobParameters @params)
        {
            _logger.Info($"JobId=[{@params.JobId}] OnStopJob");
            // Cancellation goes through the shared sync controller rather than a per-job token.
            _syncController.CancelCurrentSyncOperation();

            // Signal to retry the job at a time of the system's choosing
            return true;
        }
        /// <summary>
        /// Resolves from App.Container only after InitializeAppIfRequired has run for this context.
        /// </summary>
        private void InitializeIfRequired()
        {
            lock (_lockObj)
            {
                if (!_isInitialized)
                {
                    SyncQueueServiceAppInitializer.InitializeAppIfRequired(ApplicationContext);
                    _logger = App.Container.Resolve<ILogger>();
                    _appState = App.Container.Resolve<IAppState>();
                    _repositoryInitializerService = App.Container.Resolve<IRepositoryInitializerService>();
                    _syncController = App.Container.Resolve<ISyncController>();
                    _isInitialized = true;
                }
            }
        }
    }
}
