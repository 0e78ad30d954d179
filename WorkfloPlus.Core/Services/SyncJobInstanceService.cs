/*
 * Keeps the device's job instances and job suggestions in step with the server, and tracks local
 * job changes that still need uploading. Sync and SyncSuggestionsAsync download from the jobs web
 * API when the user holds the job-read scope, then write the results to local storage.
 * UpdateJobInstances upserts each downloaded job through the updater and deletes uploaded local
 * instances the server no longer lists. Job and step lifecycle events all pass through
 * PostJobModelUpdate, which stores a pending sync task and makes sure an upload service is queued
 * on the platform sync queue. The remaining methods query or recover those stored sync tasks.
 */
namespace WorkfloPlus.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.Logging;
    using Cyriro.Mobile.Services.Support.Sync;
    using Cyriro.Mobile.Models.Sync;
    using WorkfloPlus.Core.Services.Support;
    using WorkfloPlus.Core.WebApi;
    using WorkfloPlus.Core.WebApi.Jobs;
    using WorkfloPlus.Core.Repositories;
    using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

    public class SyncJobInstanceService : ISyncJobInstanceService
    {
        private readonly IJobInstanceRepository _jobInstanceRepository;
        private readonly IJobSuggestionRepository _jobSuggestionRepository;
        private readonly IJobInstanceStepRepository _jobInstanceStepRepository;
        private readonly IJobInstanceSyncTaskRepository _jobInstanceSyncTaskRepository;
        private readonly IAppState _appState;
        private readonly IPlatformSyncQueue _platformSyncQueue;
        private readonly IJobsWebApi _jobsWebApi;
        private readonly ILogger _logger;
        private readonly ISyncJobInstanceUpdater _syncJobInstanceUpdater;

        public SyncJobInstanceService(
            IJobInstanceRepository jobInstanceRepository,
            IJobInstanceStepRepository jobInstanceStepRepository,
            IAppState appState,
            IPlatformSyncQueue platformSyncQueue,
            IJobInstanceSyncTaskRepository jobInstanceSyncTaskRepository,
            IJobsWebApi jobsWebApi,
            ILogger logger,
            ISyncJobInstanceUpdater syncJobInstanceUpdater,
            IJobSuggestionRepository jobSuggestionRepository)
        {
            _jobInstanceRepository = jobInstanceRepository;
            _jobInstanceStepRepository = jobInstanceStepRepository;
            _appState = appState;
            _platformSyncQueue = platformSyncQueue;
            _jobInstanceSyncTaskRepository = jobInstanceSyncTaskRepository;
            _jobsWebApi = jobsWebApi;
            _logger = logger;
            _syncJobInstanceUpdater = syncJobInstanceUpdater;
            _jobSuggestionRepository = jobSuggestionRepository;
        }

        public async Task<GetApiResult<IEnumerable<JobSuggestionModel>>> SyncSuggestionsAsync(CancellationToken cancellationToken)
        {
            // Without the scope, the method returns a result marked Done without calling the
            // server or touching stored suggestions, so a caller that checks only the status
            // treats the skip as completion.
            if (!_appState.HasClaim(AppState.ClaimTypeScope, AppState.ScopeReadJob))
            {
                _logger.Info($"Skipping sync job suggestions, user does not have job.read scope");
                return new GetApiResult<IEnumerable<JobSuggestionModel>>() {Status = ApiResultStatus.Done};
            }

            _logger.Info($"Beginning job suggestion sync");
            var apiResult = await _jobsWebApi.GetMySuggestedJobs(cancellationToken);
            // Checked after the download and before any local write, so a cancellation during the
            // request leaves stored suggestions unchanged.
            cancellationToken.ThrowIfCancellationRequested();

            // Update Job Suggestions
            if (apiResult.WasSuccessful)
            {
                try
                {
                    _logger.Info($"Updating job suggestions");

                    await UpdateJobSuggestionsAsync(apiResult.Result, cancellationToken);

                    _logger.Info($"Finished updating job suggestions");
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error updating job suggestions", ex);
                    // A local storage failure is logged and rethrown to the caller, while a failed
                    // download only logs and returns the API result.
                    throw;
                }
            }
            else
            {
                // Local suggestions are left as they were; the caller gets the failed result with
                // its Status and Exception.
                _logger.Error($"Failed to get job suggestions from server: {apiResult.Status} {apiResult.Exception?.Message}");
            }

            return apiResult;
        }

        /// <summary>
        /// Job instance counterpart of SyncSuggestionsAsync. Per-job update and delete failures are
        /// caught inside UpdateJobInstances, so the rethrow below mainly carries repository or
        /// cancellation exceptions.
        /// </summary>
        public async Task<GetApiResult<IEnumerable<JobModel>>> Sync(CancellationToken cancellationToken)
        {
            if (!_appState.HasClaim(AppState.ClaimTypeScope, AppState.ScopeReadJob))
            {
                _logger.Info($"Skipping sync job instances, user does not have job.read scope");
                return new GetApiResult<IEnumerable<JobModel>>() {Status = ApiResultStatus.Done};
            }

            _logger.Info($"Beginning job instance sync");

            var apiResult = await _jobsWebApi.GetMyJobs(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            // Update Jobs
            if (apiResult.WasSuccessful)
            {
                try
                {
                    _logger.Info($"Updating job instances");

                    await UpdateJobInstances(apiResult.Result, cancellationToken);

                    _logger.Info($"Finished updating job instances");
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error updating job instances", ex);
                    // The cancellation checks inside UpdateJobInstances sit outside their try
                    // blocks, so an OperationCanceledException reaches this handler, is logged as
                    // an error and propagates.
                    throw;
                }
            }
            else
            {
                _logger.Error($"Failed to get job instances from server: {apiResult.Status} {apiResult.Exception?.Message}");
            }

            return apiResult;
        }

        /// <summary>
        /// Each lifecycle event adds a new sync task. Three events for the same job leave three
        /// tasks for that job.
        /// </summary>
        public async Task JobInstanceCreated(Guid jobInstanceId)
        {
            await PostJobModelUpdate(jobInstanceId);
        }

        public async Task JobInstanceAbandoned(Guid jobInstanceId)
        {
            await PostJobModelUpdate(jobInstanceId);
        }

        public async Task JobInstancePaused(Guid jobInstanceId)
        {
            await PostJobModelUpdate(jobInstanceId);
        }

        public async Task JobInstanceResumed(Guid jobInstanceId)
        {
            await PostJobModelUpdate(jobInstanceId);
        }

        public async Task JobInstanceCompleted(Guid jobInstanceId)
        {
            await PostJobModelUpdate(jobInstanceId);
        }

        /// <summary>
        /// Step events carry only a step id, so the step is loaded to find its owning job instance.
        /// </summary>
        public async Task StepStarted(Guid jobInstanceStepId)
        {
            var jobInstanceStep = await _jobInstanceStepRepository.GetJobInstanceStepByJobInstanceStepIdAsync(jobInstanceStepId);
            await PostJobModelUpdate(jobInstanceStep.JobInstanceId);
        }

        public async Task StepCompleted(Guid jobInstanceStepId)
        {
            var jobInstanceStep = await _jobInstanceStepRepository.GetJobInstanceStepByJobInstanceStepIdAsync(jobInstanceStepId);
            await PostJobModelUpdate(jobInstanceStep.JobInstanceId);
        }

        public async Task StepsCancelled(Guid jobInstanceId)
        {
            await PostJobModelUpdate(jobInstanceId);
        }

        /// <summary>
        /// The task is stored before the queue check, so it is persisted whether or not a new
        /// upload service is queued. While one is already pending or active, no second one is
        /// queued.
        /// </summary>
        public async Task PostJobModelUpdate(Guid jobInstanceId)
        {
            var syncTask = new JobInstanceSyncTask()
            {
                SyncTaskId = Guid.NewGuid(),
                Status = SyncTaskStatus.Pending,
                JobInstanceId = jobInstanceId
            };

            _logger.Info($"Adding {nameof(JobInstanceSyncTask)} SyncTaskId=[{syncTask.SyncTaskId}] for JobInstanceId=[{jobInstanceId}]");
            await _jobInstanceSyncTaskRepository.Insert(syncTask);

            if (_platformSyncQueue.IsJobInstanceUploadSyncQueueServicePendingOrActive())
            {
                _logger.Info($"JobInstanceUploadSyncQueueService is already pending or active");
            }
            else
            {
                var platformJobId = await _platformSyncQueue.QueueJobInstanceUploadSyncQueueServiceAsync();
                _logger.Info($"Queued JobInstanceUploadSyncQueueService PlatformJobId=[{platformJobId}]");
            }
        }

        /// <summary>
        /// Recovery runs only when no upload service is pending or active. Active tasks in that
        /// state have nothing running to finish them, so they are reset to pending and a fresh
        /// service is queued.
        /// </summary>
        public async Task RequeueJobInstanceUploadSyncSyncQueueServiceIfHasOutstandingSyncTasksAsync()
        {
            if (!_platformSyncQueue.IsJobInstanceUploadSyncQueueServicePendingOrActive())
            {
                _platformSyncQueue.DequeueAllJobTasks();

                var stalledSyncTasks = await _jobInstanceSyncTaskRepository.GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync();

                // The count check only guards the log line; the loop does nothing on an empty
                // list.
                if (stalledSyncTasks.Count > 0)
                {
                    _logger.Info($"Found {stalledSyncTasks.Count} stalled sync tasks");

                    foreach (var stalledSyncTask in stalledSyncTasks)
                    {
                        _logger.Info($"Resetting stalled SyncTaskId=[{stalledSyncTask.SyncTaskId}] status to pending");
                        await _jobInstanceSyncTaskRepository.ResetSyncTaskStatusFromSyncTaskIdAsync(stalledSyncTask.SyncTaskId);
                    }
                }

                // Example: two stalled tasks are reset to pending, this check returns true, and
                // one upload service is queued. With nothing stalled or pending, nothing is
                // queued.
                if (await _jobInstanceSyncTaskRepository.HasPendingSyncTasksAsync())
                {
                    var platformJobId = await _platformSyncQueue.QueueJobInstanceUploadSyncQueueServiceAsync();
                    _logger.Info($"Re-queued JobInstanceUploadSyncQueueService PlatformJobId=[{platformJobId}]");
                }
            }
        }

        /// <summary>
        /// Returns true when the repository reports no outstanding tasks for the job, so a job that
        /// never had a sync task counts as synchronized.
        /// </summary>
        public async Task<bool> HasJobInstanceSynchronizedAsync(Guid jobInstanceId)
        {
            // The guard runs before the repository query.
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));
            return !await _jobInstanceSyncTaskRepository.HasOutstandingSyncTasksForJobInstanceIdAsync(jobInstanceId);
        }

        public async Task<bool> HasOutstandingSyncTasksAsync()
        {
            return await _jobInstanceSyncTaskRepository.HasOutstandingSyncTasksAsync();
        }

        public async Task UpdateJobSuggestionsAsync(IEnumerable<JobSuggestionModel> jobModels, CancellationToken cancellationToken)
        {
            _logger.Info($"Deleting Job Suggestions and Storing new Job Suggestions");

            // Replacing the stored set is left entirely to the repository.
            var success = await _jobSuggestionRepository.StoreAsync(jobModels);

            // A false result is logged at info level and not thrown, so SyncSuggestionsAsync still
            // returns the download as successful.
            if (!success)
            {
                _logger.Info($"Failed to store all Job Suggestions");
            }
        }

        /// <summary>
        /// Two passes: upsert every downloaded job, then delete local instances the server no
        /// longer lists. In both loops one bad item is logged and skipped while the rest carry on,
        /// but cancellation stops the whole pass.
        /// </summary>
        public async Task UpdateJobInstances(IEnumerable<JobModel> jobModels, CancellationToken cancellationToken)
        {
            foreach (var jobModel in jobModels)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // The null-conditional operators keep this log line from throwing on a null
                    // model or metadata; the updater call below is inside the try, so anything it
                    // throws is caught.
                    _logger.Info($"Updating JobInstanceId=[{jobModel?.Metadata?.ClientJobId}] JobTitle=[{jobModel?.Metadata?.JobTitle}]");
                    await _syncJobInstanceUpdater.UpdateJobInstanceAsync(jobModel);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to update JobInstanceId=[{jobModel?.Metadata?.ClientJobId}] JobTitle=[{jobModel?.Metadata?.JobTitle}]", ex);
                }
            }

            // Any local job instance whose id is not among the downloaded jobs' ClientJobId values
            // is a deletion candidate. A downloaded job with a null or malformed ClientJobId matches
            // no local job instance and does not stop the pass. Because jobModels is
            // re-enumerated for every local row, the cost is local count times server count.
            var localJobInstancesToDelete = (await _jobInstanceRepository.GetAllJobInstancesAsync())
                .Where(x => !jobModels.Any(y => Guid.TryParse(y?.Metadata?.ClientJobId, out var clientJobId) && clientJobId == x.JobInstanceId))
                .ToList();

            // An empty jobModels list matches nothing, so every local instance reaches this loop,
            // and only the ServerJobInstanceId check keeps it from being deleted.
            foreach (var localJobInstanceToDelete in localJobInstancesToDelete)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // An empty ServerJobInstanceId means the instance was never uploaded, so it
                    // cannot be on the server's list yet. Example: a job started offline is
                    // missing from the download but is kept.
                    if (string.IsNullOrEmpty(localJobInstanceToDelete.ServerJobInstanceId))
                    {
                        _logger.Warn($"Skipping deletion of JobInstanceId=[{localJobInstanceToDelete?.JobInstanceId}] JobTitle=[{localJobInstanceToDelete?.Name}] - Has not yet been uploaded to server");
                        continue;
                    }

                    _logger.Info($"Deleting JobInstanceId=[{localJobInstanceToDelete?.JobInstanceId}] JobTitle=[{localJobInstanceToDelete?.Name}] - JobInstance does not exist in jobs downloaded form server");
                    await _syncJobInstanceUpdater.DeleteJobInstanceAsync(localJobInstanceToDelete);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to delete JobInstanceId=[{localJobInstanceToDelete?.JobInstanceId}] JobTitle=[{localJobInstanceToDelete?.Name}]", ex);
                }
            }
        }

        public async Task<IEnumerable<Guid>> GetJobInstancesWithOutstandingSyncTasksAsync()
        {
            return await _jobInstanceSyncTaskRepository.GetJobInstancesWithOutstandingSyncTasksAsync();
        }

        public async Task<long> GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(Guid jobInstanceId)
        {
            return await _jobInstanceSyncTaskRepository.GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(jobInstanceId);
        }

        public async Task<long> GetOutstandingSyncTasksFileSizeAsync()
        {
            return await _jobInstanceSyncTaskRepository.GetOutstandingSyncTasksFileSizeAsync();
        }
    }
}
