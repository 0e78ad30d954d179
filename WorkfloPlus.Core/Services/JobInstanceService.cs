using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Error;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.Services.Support;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Service that provides access Job instance functionality
    /// </summary>
    public class JobInstanceService : IJobInstanceService
    {
        private readonly IJobInstanceRepository _jobInstanceRepository;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IJobsWebApi _jobsWebApi;
        private readonly ISyncJobInstanceUpdater _syncJobInstanceUpdater;

        /// <summary>
        /// Construct this service instance
        /// </summary>
        /// <param name="jobInstanceRepository">The repository used to store and retrieve job instance data</param>
        /// <param name="dateTimeProvider">The date time provider used to get the current date and time</param>
        /// <param name="jobsWebApi">The Web Api client used to assign a job</param>
        /// <param name="syncJobInstanceUpdater">The service used to delete a synchronized job instance after it has be updated</param>
        public JobInstanceService(IJobInstanceRepository jobInstanceRepository, IDateTimeProvider dateTimeProvider,
            IJobsWebApi jobsWebApi, ISyncJobInstanceUpdater syncJobInstanceUpdater)
        {
            _jobInstanceRepository = jobInstanceRepository;
            _dateTimeProvider = dateTimeProvider;
            _jobsWebApi = jobsWebApi;
            _syncJobInstanceUpdater = syncJobInstanceUpdater;
        }

        /// <summary>
        /// Starts a job
        /// </summary>
        /// <param name="jobId">The ID of the job that will be started</param>
        /// <param name="name">The name of the instance that will be started</param>
        /// <param name="jobVersionId">The version ID of the job that will be started</param>
        /// <param name="scheduledJobId">The ID of the scheduled job that will be started (if the job was started via the Scheduler)</param>
        /// <param name="scheduledTaskId">The ID of the scheduled task that will be started (if the job was started via the Scheduler)</param>
        /// <param name="metadata">The metadata to add to the started job instance (optional)</param>
        /// <returns>The job instance that was started</returns>
        public async Task<JobInstanceModel> StartNewJobInstanceAsync(Guid jobId, string name, Guid jobVersionId, string scheduledJobId,
            string scheduledTaskId, IDictionary<string, string> metadata = null)
        {
            // Created and last-updated dates share one captured value, so a newly started instance
            // always has CreatedDate equal to LastUpdatedDate.
            DateTime currentDate = _dateTimeProvider.GetCurrentDateTime();

            JobInstanceModel jobInstance = new JobInstanceModel
            {
                JobId = jobId,
                JobInstanceId = Guid.NewGuid(),
                JobVersionId = jobVersionId,
                Name = name,
                ScheduledJobId = scheduledJobId,
                ScheduledTaskId = scheduledTaskId,
                CreatedDate = currentDate,
                LastUpdatedDate = currentDate,
                Status = JobInstanceStatus.Started,
                Metadata = metadata
            };

            // The result of the store is not checked; a duplicate JobInstanceId would return
            // false, but a fresh Guid makes that unlikely, and the model is returned whether or
            // not it was stored.
            await StoreJobInstanceAsync(jobInstance);

            return jobInstance;
        }

        /// <summary>
        /// Pauses a job
        /// </summary>
        /// <param name="jobInstanceId">The ID of the job instance that will be paused</param>
        /// <returns>The job instance that was paused</returns>
        public async Task<JobInstanceModel> PauseJobInstanceAsync(Guid jobInstanceId)
        {
            JobInstanceModel jobInstance = await GetJobInstanceByJobInstanceIdAsync(jobInstanceId);
            // A missing instance raises an exception rather than returning null, so callers of
            // pause, resume, complete and abandon never receive a null model.
            Exception.Throw.IfNull(jobInstance, $"{nameof(jobInstanceId)} not found in the database");

            return await UpdateJobInstanceStatus(jobInstance, JobInstanceStatus.Paused);
        }

        /// <summary>
        /// Resumes a job
        /// </summary>
        /// <param name="jobInstanceId">The ID of the job instance that will be resumed</param>
        /// <returns>The job instance that was resumed</returns>
        public async Task<JobInstanceModel> ResumeJobInstanceAsync(Guid jobInstanceId)
        {
            JobInstanceModel jobInstance = await GetJobInstanceByJobInstanceIdAsync(jobInstanceId);
            Exception.Throw.IfNull(jobInstance, $"{nameof(jobInstanceId)} not found in the database");

            // Resuming sets the status to InProgress, not Started, so a resumed instance can be
            // told apart from one that has just been started.
            return await UpdateJobInstanceStatus(jobInstance, JobInstanceStatus.InProgress);
        }

        /// <summary>
        /// Completes a job
        /// </summary>
        /// <param name="jobInstanceId">The ID of the job instance that will be completed</param>
        /// <returns>The job instance that was completed</returns>
        public async Task<JobInstanceModel> CompleteJobInstanceAsync(Guid jobInstanceId)
        {
            JobInstanceModel jobInstance = await GetJobInstanceByJobInstanceIdAsync(jobInstanceId);
            Exception.Throw.IfNull(jobInstance, $"{nameof(jobInstanceId)} not found in the database");

            return await UpdateJobInstanceStatus(jobInstance, JobInstanceStatus.Complete);
        }

        /// <summary>
        /// Abandons a job
        /// </summary>
        /// <param name="jobInstanceId">The ID of the job instance that will be abandoned</param>
        /// <param name="abandonReason">The reason why the job was abandoned</param>
        /// <returns>The job instance that was abandoned</returns>
        public async Task<JobInstanceModel> AbandonJobInstanceAsync(Guid jobInstanceId, string abandonReason)
        {
            JobInstanceModel jobInstance = await GetJobInstanceByJobInstanceIdAsync(jobInstanceId);
            Exception.Throw.IfNull(jobInstance, $"{nameof(jobInstanceId)} not found in the database");

            // The reason is set on the model before the status update, so it is saved in the same
            // repository update as the Abandoned status.
            jobInstance.AbandonReason = abandonReason;
            return await UpdateJobInstanceStatus(jobInstance, JobInstanceStatus.Abandoned);
        }

        /// <summary>
        /// Sets the last updated time of a job instance
        /// </summary>
        /// <param name="jobInstanceId">The id of the job instance that will be updated</param>
        /// <param name="dateTime">The date and time in which to set the job instance's last updated date</param>
        /// <returns>The job instance that was updated</returns>
        public async Task<JobInstanceModel> SetLastUpdatedDateAsync(Guid jobInstanceId, DateTime dateTime)
        {
            JobInstanceModel jobInstance = await GetJobInstanceByJobInstanceIdAsync(jobInstanceId);
            Exception.Throw.IfNull(jobInstance, $"{nameof(jobInstanceId)} not found in the database");

            // Unlike the status changes, this uses the caller's date and not the provider's
            // current time, so the date may be in the past or the future.
            jobInstance.LastUpdatedDate = dateTime;
            await UpdateJobInstanceAsync(jobInstance);

            return jobInstance;
        }

        /// <summary>
        /// Stores a job instance
        /// </summary>
        /// <param name="jobInstance">The job instance to store</param>
        /// <returns>True if the job instance was stored, false if a job instance with the same identifier already exists</returns>
        public Task<bool> StoreJobInstanceAsync(JobInstanceModel jobInstance)
        {
            return _jobInstanceRepository.StoreAsync(jobInstance);
        }

        /// <summary>
        /// Deletes a job instance
        /// </summary>
        /// <param name="jobInstance">The job instance to delete</param>
        /// <returns>True if the job instance was deleted</returns>
        public Task<bool> DeleteJobInstanceAsync(JobInstanceModel jobInstance)
        {
            return _jobInstanceRepository.DeleteAsync(jobInstance);
        }

        /// <summary>
        /// Updates a job instance
        /// </summary>
        /// <param name="jobInstance">The job instance to update</param>
        /// <returns>True if the job instance was updated</returns>
        public Task<bool> UpdateJobInstanceAsync(JobInstanceModel jobInstance)
        {
            return _jobInstanceRepository.UpdateAsync(jobInstance);
        }

        /// <summary>
        /// Get all job instances on the device
        /// </summary>
        /// <returns>All job instances on the device</returns>
        public async Task<IEnumerable<JobInstanceModel>> GetAllJobInstancesAsync()
        {
            return await _jobInstanceRepository.GetAllJobInstancesAsync();
        }

        /// <summary>
        /// Gets a job instance using an identifier
        /// </summary>
        /// <param name="jobInstanceId">The ID of the job instance to retrieve</param>
        /// <returns>If exists; a job instance that matches the provided job instance identifier. If not; a null response</returns>
        public async Task<JobInstanceModel> GetJobInstanceByJobInstanceIdAsync(Guid jobInstanceId)
        {
            return await _jobInstanceRepository.GetJobInstanceByJobInstanceIdAsync(jobInstanceId);
        }

        /// <summary>
        /// Assign a job instance to a user
        /// </summary>
        /// <param name="jobInstanceId">The ID of the job instance to be assigned</param>
        /// <param name="userId">The ID of the user that will be assigned</param>
        /// <param name="cancellationToken">The cancellation token used to cancel the web call</param>
        /// <returns>Success status</returns>
        public async Task<WebCallSuccessStatus> AssignJob(Guid jobInstanceId, string userId, CancellationToken cancellationToken)
        {
            // The local instance is read before the web call because it is needed for the delete
            // after a successful assignment; it may be null if the ID is not on the device, and
            // this is not checked.
            JobInstanceModel jobInstanceModel = await _jobInstanceRepository.GetJobInstanceByJobInstanceIdAsync(jobInstanceId);

            var response = await _jobsWebApi.AssignJob(jobInstanceId, userId, cancellationToken);

            // Any status other than Success, including a cancelled or failed call, is reported as
            // RequestFailed.
            WebCallSuccessStatus responseStatus = WebCallSuccessStatus.RequestFailed;

            if (response.Status == ApiResult.WebCallStatus.Success)
            {
                responseStatus = WebCallSuccessStatus.ProcessedOnServer;
                // The local copy is removed only after the server accepts the assignment, so a
                // failed call leaves the instance on the device.
                await _syncJobInstanceUpdater.DeleteJobInstanceAsync(jobInstanceModel);
            }

            return responseStatus;
        }

        /// <summary>
        /// All status transitions go through here, so each one refreshes LastUpdatedDate from the
        /// date time provider and persists the change; no rule on which transitions are allowed is
        /// enforced.
        /// </summary>
        private async Task<JobInstanceModel> UpdateJobInstanceStatus(JobInstanceModel jobInstance, JobInstanceStatus status)
        {
            jobInstance.Status = status;
            jobInstance.LastUpdatedDate = _dateTimeProvider.GetCurrentDateTime();
            await UpdateJobInstanceAsync(jobInstance);

            return jobInstance;
        }
    }
}
