using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Components.KeyValueStorage;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Models.Job;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Workflows;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Service that provides access to Job storage and retrieval, and provides access to Job Usage Configuration
    /// </summary>
    public class JobService : IJobService
    {
        /// <summary>
        /// Storage key shared by the read and the save of the jobs last-refresh time; both must use
        /// the same value.
        /// </summary>
        private const string JobsLastUpdatedKey = "JobsLastUpdated";

        private readonly IJobRepository _jobRepository;
        private readonly IStorageProvider<Stream> _streamStorageProvider;
        private readonly IKeyValueStorage _keyValueStorage;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IWorkflowsApi _workflowsApi;

        /// <summary>
        /// Construct this instance
        /// </summary>
        /// <param name="jobRepository">The repository used to store and retrieve job data</param>
        /// <param name="streamStorageProvider">The storage provider used to create new storage directories</param>
        /// <param name="keyValueStorage">The key value storage used to store the last updated date of a job</param>
        /// <param name="dateTimeProvider">The date time provider used to get the current date and time</param>
        /// <param name="workflowsApi">The Web Api client used to retrieve users by workflow id</param>
        public JobService(IJobRepository jobRepository, IStorageProvider<Stream> streamStorageProvider, 
            IKeyValueStorage keyValueStorage, IDateTimeProvider dateTimeProvider, IWorkflowsApi workflowsApi)
        {
            _jobRepository = jobRepository;
            _streamStorageProvider = streamStorageProvider;
            _keyValueStorage = keyValueStorage;
            _dateTimeProvider = dateTimeProvider;
            _workflowsApi = workflowsApi;
        }

        /// <summary>
        /// Gets all jobs in the repository
        /// </summary>
        /// <returns>If exists; all jobs in the repository. If not; a null response</returns>
        public async Task<IEnumerable<JobModel>> GetAllJobAsync()
        {
            return await _jobRepository.GetAllJobsAsync();
        }

        /// <summary>
        /// Gets a job using an identifier
        /// </summary>
        /// <param name="jobId">The ID of the job to retrieve</param>
        /// <param name="versionId">The version ID of the job to retrieve (optional)</param>
        /// <returns>If exists; a job that matches the provided job identifier. If not; a null response</returns>
        public async Task<JobModel> GetJobByJobIdAsync(Guid jobId, Guid? versionId)
        {
            return await _jobRepository.GetJobByJobIdAsync(jobId, versionId);
        }

        /// <summary>
        /// Gets the last updated time of all jobs in the repository
        /// </summary>
        /// <returns>The last updated date time</returns>
        public DateTime GetJobsLastUpdatedDate()
        {
            // DateTime.MinValue is the fallback when nothing has been saved yet or the stored
            // value cannot be read, so callers see that the jobs have never been refreshed.
            var lastUpdatedDate = DateTime.MinValue;
            try
            {
                // Any exception from reading is swallowed, so this method never throws and a
                // corrupt entry behaves like a missing one.
                lastUpdatedDate = _keyValueStorage.ReadObject<DateTime>(JobsLastUpdatedKey);
            }
            catch (Exception)
            {
                // ignored
            }
            return lastUpdatedDate;
        }

        /// <summary>
        /// Gets the absolute file path of a job instance version folder name
        /// </summary>
        /// <param name="folderName">The name of the job instance version</param>
        /// <returns>The absolute file path of a job instance version folder name</returns>
        public string GetWorkflowFilePath(string folderName)
        {
            // Workflow files are kept in external storage, where WorkflowFileStreamProcessing writes them.
            return _streamStorageProvider.GetPath(externalStorage: true, folderName);
        }

        /// <summary>
        /// Update the jobs last updated in the repository
        /// </summary>
        public void UpdateJobsLastUpdatedDate()
        {
            // Records the provider's current time rather than a time from the server, so the value
            // reflects when the device refreshed.
            _keyValueStorage.SaveObject(JobsLastUpdatedKey, _dateTimeProvider.GetCurrentDateTime());
        }

        /// <summary>
        /// Get users for workflow by ID
        /// </summary>
        /// <param name="jobId">The ID of the job to retrieve users by</param>
        /// <param name="cancellationToken">The cancellation token used to cancel the web call</param>
        /// <returns>Success status and the user list</returns>
        public async Task<Tuple<WebCallSuccessStatus, IList<User>>> GetUsersForWorkflowAsync(Guid jobId, CancellationToken cancellationToken)
        {
            var response = await _workflowsApi.GetUsersForWorkflow(jobId, cancellationToken);

            // A cancellation that arrives after the call has returned still throws here instead of
            // returning a result.
            cancellationToken.ThrowIfCancellationRequested();

            WebCallSuccessStatus success;
            if (response.Status == ApiResult.WebCallStatus.Success)
            {
                success = WebCallSuccessStatus.ProcessedOnServer;
            }
            else
            {
                success = WebCallSuccessStatus.RequestFailed;
            }

            // The result is passed through even on failure, so callers must check the status
            // before using the user list, which may be null.
            return new Tuple<WebCallSuccessStatus, IList<User>>(success, response.Result);
        }
    }
}
