using System.Threading.Tasks;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Start-up checks: stored session, local databases, team settings and sync tasks left queued
    /// by an earlier run.
    /// </summary>
    public class AppStartController : IAppStartController
    {
        private readonly IAppState _appState;
        private readonly IRepositoryInitializerService _repositoryInitializerService;
        private readonly ISettingsService _settingsService;
        private readonly ISyncJobInstanceService _syncJobInstanceService;
        private readonly ISyncResourceService _syncResourceService;
        private readonly ISyncScheduledJobsService _syncScheduledJobsService;

        public AppStartController(IAppState appState, IRepositoryInitializerService repositoryInitializerService,
            ISettingsService settingsService, ISyncJobInstanceService syncJobInstanceService,
            ISyncResourceService syncResourceService, ISyncScheduledJobsService syncScheduledJobsService)
        {
            _appState = appState;
            _repositoryInitializerService = repositoryInitializerService;
            _settingsService = settingsService;
            _syncJobInstanceService = syncJobInstanceService;
            _syncResourceService = syncResourceService;
            _syncScheduledJobsService = syncScheduledJobsService;
        }

        /// <summary>
        /// Restores the saved session; logged in when both the authentication context and the
        /// access token were stored.
        /// </summary>
        public async Task<bool> IsLoggedIn()
        {
            return await _appState.Load() && _appState.AccessToken != null;
        }

        public Task<bool> InitializeRepositoriesAsync()
        {
            return _repositoryInitializerService.InitializeRepositoriesAsync();
        }

        public bool CheckRepositoriesInitialized()
        {
            return _repositoryInitializerService.CheckRepositoriesInitialized();
        }

        /// <summary>
        /// Puts job instance, resource and scheduled job uploads that are still outstanding back on
        /// the platform sync queue.
        /// </summary>
        public async Task RequeueMissingSyncTasksAsync()
        {
            await _syncJobInstanceService.RequeueJobInstanceUploadSyncSyncQueueServiceIfHasOutstandingSyncTasksAsync();
            await _syncResourceService.RequeueResourceUploadSyncQueueServiceIfHasOutstandingSyncTasksAsync();
            await _syncScheduledJobsService.RequeueUploadSyncSyncQueueServiceIfHasOutstandingSyncTasksAsync();
        }

        public bool HasTeamSettings()
        {
            return _settingsService.HasTeamSettings();
        }
    }
}
