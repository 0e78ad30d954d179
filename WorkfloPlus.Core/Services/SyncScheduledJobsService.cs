/*
 * Keeps the device's scheduled jobs and tasks in step with the scheduler service and posts local
 * status changes back as data sync tasks. SyncScheduledJobsAsync fetches the user's jobs and hands
 * them to UpdateScheduledJobsAsync. That method deletes local jobs the server no longer lists,
 * stores jobs and tasks that are new or newer, and publishes a notification for newly stored jobs
 * in the Scheduled state. ScheduledTaskUpdated and ScheduledJobUpdated serialize a status request
 * into a pending PostDataSyncTask, and PostUpdate inserts it and queues the data upload service if
 * none is pending or active. A recovery method resets stalled post-data tasks and re-queues that
 * service.
 */
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Logging;
using WorkfloPlus.Core.WebApi.Scheduler;
using WorkfloPlus.Core.Repositories;
using Cyriro.Mobile.Application.Support.DataConversion;
using System;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Models.Scheduler;
using System.Linq;
using Cyriro.Mobile.Services.Support.Sync;
using Cyriro.Mobile.Application.Support.Messenger;
using WorkfloPlus.Core.MessageTypes;
using System.Threading;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;
using System.Collections.Generic;

namespace WorkfloPlus.Core.Services
{
    public class SyncScheduledJobsService : ISyncScheduledJobsService
    {
        private readonly IScheduledJobRepository _scheduledJobRepository;
        private readonly IScheduledTaskRepository _scheduledTaskRepository;
        private readonly IJobInstanceRepository _jobInstanceRepository;
        private readonly IPostDataSyncTaskRepository _postDataSyncTaskRepository;
        private readonly ISchedulerWebApi _schedulerWebApi;
        private readonly ILogger _logger;
        private readonly IDataConverter _dataConverter;
        private readonly IEventMessenger _eventMessenger;
        private readonly IPlatformSyncQueue _platformSyncQueue;


        public SyncScheduledJobsService(
            IScheduledJobRepository scheduledJobRepository,
            IScheduledTaskRepository scheduledTaskRepository,
            IJobInstanceRepository jobInstanceRepository,
            IPostDataSyncTaskRepository postDataSyncTaskRepository,
            ISchedulerWebApi schedulerWebApi,
            ILogger logger,
            IPlatformSyncQueue platformSyncQueue,
            IDataConverter dataConverter,
            IEventMessenger eventMessenger)
        {
            _scheduledJobRepository = scheduledJobRepository;
            _scheduledTaskRepository = scheduledTaskRepository;
            _jobInstanceRepository = jobInstanceRepository;
            _postDataSyncTaskRepository = postDataSyncTaskRepository;
            _schedulerWebApi = schedulerWebApi;
            _logger = logger;
            _platformSyncQueue = platformSyncQueue;
            _dataConverter = dataConverter;
            _eventMessenger = eventMessenger;
        }

        /// <summary>
        /// Returns the raw API result whether or not it succeeded, so callers must check
        /// WasSuccessful; a failed fetch is only logged.
        /// </summary>
        public async Task<WorkfloPlus.Core.WebApi.GetApiResult<System.Collections.Generic.IEnumerable<ScheduledJobModel>>> SyncScheduledJobsAsync(CancellationToken cancellationToken)
        {
            _logger.Info("Beginning scheduled jobs sync");

            var apiResult = await _schedulerWebApi.GetMyJobs(cancellationToken);

            // Cancellation is checked after the fetch returns, so a cancelled token stops the call
            // before any local data changes.
            cancellationToken.ThrowIfCancellationRequested();

            if (apiResult.WasSuccessful)
            {
                try
                {
                    _logger.Info("Updating scheduled jobs");

                    await UpdateScheduledJobsAsync(apiResult.Result, cancellationToken);

                    _logger.Info("Finished updating scheduled jobs");
                }
                catch (Exception ex)
                {
                    _logger.Error("Error updating scheduled jobs", ex);

                    // Errors while updating are logged here and rethrown unchanged to the caller.
                    throw;
                }
            }
            else
            {
                _logger.Error($"Failed to get scheduled jobs from server: {apiResult.Status} {apiResult.Exception?.Message}");
            }

            return apiResult;
        }

        /// <summary>
        /// Runs deletion, then job and task storage, then the notification. Cancellation is checked
        /// per job, so a cancelled run keeps whatever it already deleted or stored.
        /// </summary>
        public async Task UpdateScheduledJobsAsync(IEnumerable<ScheduledJobModel> scheduledJobs, CancellationToken cancellationToken)
        {
            var localScheduledJobs = await _scheduledJobRepository.GetAllScheduledJobsAsync();

            // A local job counts as deleted when its JobId is missing from the incoming list; an
            // empty incoming list marks every local job for deletion.
            var deletedJobs = localScheduledJobs.Where(x => !scheduledJobs.Select(y => y.JobId).Contains(x.JobId)).ToList();

            // Remove any deleted jobs from the device
            ScheduledJobModel localJob;
            foreach(var job in deletedJobs)
            {
                localJob = job;

                cancellationToken.ThrowIfCancellationRequested();

                _logger.Info("Deleting the removed scheduled job [" + localJob.JobId + "] - [" + localJob.Name + "]");
                await this._scheduledJobRepository.DeleteAsync(localJob);

                // The job's tasks are removed by job id after the job itself, so a deleted job
                // leaves no tasks behind.
                await _scheduledTaskRepository.DeleteByJobIdAsync(localJob.JobId);
            }

            // Get or update all of the jobs
            var updatedJobs = new List<ScheduledJobModel>();
            foreach (var job in scheduledJobs)
            {
                cancellationToken.ThrowIfCancellationRequested();

                localJob = localScheduledJobs.FirstOrDefault(x => x.JobId == job.JobId);

                // An existing local job gets its stored tasks loaded so the task loop below can
                // compare them with the server's tasks by TaskId.
                if (localJob != null) localJob.Tasks = (await _scheduledTaskRepository.GetAllScheduledTasksForScheduledJobIdAsync(localJob.JobId)).ToList();

                // If the job hasn't changed, don't store it
                if (localJob == null || job.Updated > localJob.Updated)
                {
                    _logger.Info("Adding/Updating the scheduled job [" + job.JobId + "] - [" + job.Name + "]");

                    await _scheduledJobRepository.StoreAsync(job);

                    // Don't show changes that have already happened (status not equal to scheduled)
                    if (job.State == ScheduledJobState.Scheduled)
                        updatedJobs.Add(job);
                }

                // Get/Update all of the tasks for jobs
                foreach (var task in job.Tasks)
                {
                    // A task is stored when the job is new, when no local task has the same id, or
                    // when a local task with the same id is older.
                    if (localJob == null || !localJob.Tasks.Any(x => x.TaskId == task.TaskId) || localJob.Tasks.Any(x => x.TaskId == task.TaskId && x.Updated < task.Updated))
                    {
                        _logger.Info("Adding/Updating the scheduled task [" + task.TaskId + "] for job [" + job.JobId + "] - [" + job.Name + "]");

                        // The parent job id is set before storing; ScheduledTaskUpdated later uses
                        // it to build the task status URL.
                        task.ParentScheduledJobId = job.JobId;

                        await _scheduledTaskRepository.StoreAsync(task);
                    }
                }
            }

            // With one new job the message carries its name as well as the count of 1; with three
            // it carries only NumberOfNewJobs = 3.
            if (updatedJobs.Any())
            {
                var notificationArgs = new ScheduledJobNotificationMessage();
                notificationArgs.NumberOfNewJobs = updatedJobs.Count;

                if (updatedJobs.Count == 1)
                {
                    notificationArgs.JobTitle = updatedJobs[0].Name;
                }

                _eventMessenger.Publish(notificationArgs);
            }
        }

        /// <summary>
        /// Finds the scheduled task through the job instance, using the instance id as text for the
        /// client task id, and queues a status update carrying the task's state and Updated time.
        /// </summary>
        public async Task ScheduledTaskUpdated(Guid jobInstanceId)
        {
            var jobInstance = _jobInstanceRepository.GetJobInstanceByJobInstanceId(jobInstanceId);
            var task = await _scheduledTaskRepository.GetScheduledTaskByClientTaskIdAsync(jobInstance.JobInstanceId.ToString());

            if (task != null)
            {
                var taskStatusRequest = new UpdateTaskStatusRequest
                {
                    ClientJobId = jobInstanceId.ToString(),
                    State = task.State,
                    Updated = task.Updated
                };

                var syncTask = new PostDataSyncTask
                {
                    SyncTaskId = Guid.NewGuid(),
                    Status = SyncTaskStatus.Pending,
                    SyncTaskType = SyncTaskType.ScheduledJobTask,
                    RequestUrl = $"/scheduledjobs/v1/{task.ParentScheduledJobId}/tasks/{task.ArtifactId}/status",
                    ArtifactId = task.ArtifactId,
                    DataModel = _dataConverter.Serialize(taskStatusRequest)
                };

                await PostUpdate(syncTask);
            }
            else
            {
                _logger.Error($"Unable to find a ScheduledTask with the id [{jobInstance.JobId}]");
            }
        }

        /// <summary>
        /// Queues a job-level status update with the stored job's state and Updated time; the URL
        /// uses the id passed in.
        /// </summary>
        public async Task ScheduledJobUpdated(String scheduledJobId)
        {
            var job = await _scheduledJobRepository.GetScheduledJobByScheduledJobIdAsync(scheduledJobId);

            if (job != null)
            {
                var jobStatusRequest = new UpdateScheduledJobStatusRequest
                {
                    State = job.State,
                    Updated = job.Updated
                };

                var syncTask = new PostDataSyncTask
                {
                    SyncTaskId = Guid.NewGuid(),
                    Status = SyncTaskStatus.Pending,
                    SyncTaskType = SyncTaskType.ScheduledJob,
                    RequestUrl = $"/scheduledjobs/v1/{scheduledJobId}/status",
                    ArtifactId = job.JobId,
                    DataModel = _dataConverter.Serialize(jobStatusRequest)
                };

                await PostUpdate(syncTask);
            }
            else
            {
                _logger.Error($"Unable to find a ScheduledTask with the id [{scheduledJobId}]");
            }
        }

        /// <summary>
        /// Recovery step for post-data tasks. It only runs when no data upload service is pending or
        /// active, so tasks marked active have no running worker.
        /// </summary>
        public async Task RequeueUploadSyncSyncQueueServiceIfHasOutstandingSyncTasksAsync()
        {
            if (!_platformSyncQueue.IsDataUploadSyncQueueServicePendingOrActive())
            {
                // remove all job tasks from the queue
                _platformSyncQueue.DequeueAllJobTasks();

                // See if we have any stalled tasks (i.e. tasks that are still in progress but not actually receiving any updates/progress
                var stalledTasks = await _postDataSyncTaskRepository.GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync();

                if (stalledTasks.Count > 0)
                {
                    _logger.Info($"Found {stalledTasks.Count} stalled sync tasks");

                    foreach (var task in stalledTasks)
                    {
                        _logger.Info($"Resetting stalled SyncTaskId=[{task.SyncTaskId}] status to pending");

                        // Each stalled task is updated on its own call, and only its status is set
                        // back to pending.
                        await _postDataSyncTaskRepository.UpdateSyncTaskStatusAsync(task.SyncTaskId, SyncTaskStatus.Pending);
                    }
                }

                // Check if there are any pending tasks (should normally also be the case where a previous run of the JobInstanceUploadSyncQueueService failed/was exited before completing
                var hasPendingSyncTasks = await _postDataSyncTaskRepository.HasPendingSyncTasksAsync();

                if (hasPendingSyncTasks)
                {
                    // This runs only when pending tasks exist, which includes any tasks reset just
                    // above.
                    var platformJobId = await _platformSyncQueue.QueueDataUploadSyncQueueServiceAsync();

                    _logger.Info($"Re-queued DataUploadSyncQueueService PlatformJobId=[{platformJobId}]");
                }
            }
        }

        public async Task<bool> HasOutstandingSyncTasksAsync()
        {
            return await _postDataSyncTaskRepository.HasOutstandingSyncTasksAsync();
        }

        /// <summary>
        /// Inserts the sync task first, then queues the data upload service only if one is not
        /// already pending or active; otherwise the new task waits in the repository as pending.
        /// </summary>
        private async Task PostUpdate(PostDataSyncTask postDataSyncTask)
        {
            _logger.Info($"Adding scheduledJobUpdateSyncTask SyncTaskId=[{postDataSyncTask.SyncTaskId}]" +
                         $" of type [{postDataSyncTask.SyncTaskType}] for ArtifactId=[{postDataSyncTask.ArtifactId}]");

            await _postDataSyncTaskRepository.Insert(postDataSyncTask);

            if (_platformSyncQueue.IsDataUploadSyncQueueServicePendingOrActive())
            {
                _logger.Info("UploadSyncQueueService is already pending or active");
            }
            else
            {
                var platformJobId = await _platformSyncQueue.QueueDataUploadSyncQueueServiceAsync();

                _logger.Info($"Queued UploadSyncQueueService PlatformJobId=[{platformJobId}]");
            }
        }
    }
}
