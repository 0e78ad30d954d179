/*
 * Gives the app one entry point for job work by routing each call to the job, job instance, job
 * sync or workflow file sync service. Calls that take a JobModel resolve the version through
 * VersionIdOf, so starting a job instance and downloading or cancelling a file all target the same
 * version. The status check goes from cheap to costly: first an unpacked file on the device, then
 * whether a download is running. The user lookup is the only call that adds its own timeout, taken
 * from the app configuration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Configuration.AppConfig;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Jobs (workflows), their job instances and their workflow files. A job's file operations act
    /// on the version the JobModel carries, or on its active version when it carries none.
    /// </summary>
    public class JobController : IJobController
    {
        private readonly IJobService _jobService;
        private readonly IJobInstanceService _jobInstanceService;
        private readonly ISyncWorkflowFileService _syncWorkflowFileService;
        private readonly ISyncJobService _syncJobService;
        private readonly IAppConfig _appConfig;
        private readonly ILogger _logger;

        public JobController(IJobService jobService, IJobInstanceService jobInstanceService,
            ISyncWorkflowFileService syncWorkflowFileService, ISyncJobService syncJobService, IAppConfig appConfig,
            ILogger logger)
        {
            _jobService = jobService;
            _jobInstanceService = jobInstanceService;
            _syncWorkflowFileService = syncWorkflowFileService;
            _syncJobService = syncJobService;
            _appConfig = appConfig;
            _logger = logger;
        }

        public Task<IEnumerable<JobModel>> GetAllJobsAsync()
        {
            return _jobService.GetAllJobAsync();
        }

        public Task<JobModel> GetJobByJobIdAsync(Guid jobId, Guid? versionId)
        {
            return _jobService.GetJobByJobIdAsync(jobId, versionId);
        }

        public Task<IEnumerable<JobInstanceModel>> GetAllJobInstancesAsync()
        {
            return _jobInstanceService.GetAllJobInstancesAsync();
        }

        public Task<JobInstanceModel> GetJobInstanceByJobInstanceIdAsync(Guid jobInstanceId)
        {
            return _jobInstanceService.GetJobInstanceByJobInstanceIdAsync(jobInstanceId);
        }

        /// <summary>
        /// A blank name falls back to the job's name.
        /// </summary>
        public Task<JobInstanceModel> CreateJobInstanceAsync(JobModel jobModel, string jobInstanceName, string scheduledJobId = null, string scheduledTaskId = null, IDictionary<string, string> jobMetadata = null)
        {
            // Throws for a null jobModel before any of its members are read.
            Cyriro.Mobile.Application.Support.Error.Exception.Throw.IfNull(jobModel, nameof(jobModel));
            // Null, empty or "  " gives jobModel.Name, while "Site A" is kept as given.
            var name = string.IsNullOrWhiteSpace(jobInstanceName) ? jobModel.Name : jobInstanceName;
            return _jobInstanceService.StartNewJobInstanceAsync(jobModel.JobId, name, VersionIdOf(jobModel), scheduledJobId, scheduledTaskId, jobMetadata);
        }

        public Task StartWorkflowFileDownloadingAsync(JobModel job)
        {
            _logger.Info($"Starting workflow file download for JobId=[{job.JobId}] VersionId=[{VersionIdOf(job)}]");
            return _syncWorkflowFileService.DownloadAsync(job.JobId, VersionIdOf(job));
        }

        public Task<bool> CancelWorkflowFileDownloadAsync(JobModel job)
        {
            _logger.Info($"Cancelling workflow file download for JobId=[{job.JobId}] VersionId=[{VersionIdOf(job)}]");
            return _syncWorkflowFileService.CancelAsync(job.JobId, VersionIdOf(job));
        }

        /// <summary>
        /// NotAvailable when there is no job or the requested version is not on the device;
        /// otherwise whether its workflow file is unpacked, downloading or still to download.
        /// </summary>
        public async Task<JobVersionStatus> WorkflowFileStatusAsync(JobModel job)
        {
            // The null-conditional covers both a null job and a job with no loaded version. Unlike
            // VersionIdOf, this method does not fall back to ActiveVersionId.
            if (job?.JobVersionModel == null)
            {
                return JobVersionStatus.NotAvailable;
            }

            var versionId = job.JobVersionModel.VersionId;
            // This is checked before the download state, because an unpacked file means nothing
            // remains to download.
            if (_syncWorkflowFileService.WorkflowFileExists(job.JobId, versionId))
            {
                return JobVersionStatus.Available;
            }

            return await _syncWorkflowFileService.IsDownloadingAsync(job.JobId, versionId)
                ? JobVersionStatus.Downloading
                : JobVersionStatus.NotDownloaded;
        }

        /// <summary>
        /// Fetches the version's details from the server and stores them with the job; a null
        /// versionId means the job's active version.
        /// </summary>
        public async Task<bool> DownloadJobVersionAsync(JobModel job, Guid? versionId, CancellationToken cancellationToken)
        {
            // Both a failed call and a successful call with no body give false and a warning with
            // the status, rather than an exception. The same fallback id is worked out again for
            // the log line.
            var result = await _syncJobService.DownloadJobVersion(job, versionId ?? job.ActiveVersionId, cancellationToken);
            if (!result.WasSuccessful || result.Result == null)
            {
                _logger.Warn($"Could not download version [{versionId ?? job.ActiveVersionId}] of JobId=[{job.JobId}]: {result.Status}");
                return false;
            }

            return true;
        }

        public string GetWorkflowFilePath(Guid jobId, Guid versionId)
        {
            // The folder name is built from both ids, so each version gets its own folder, and the
            // job service turns that name into the full path.
            return _jobService.GetWorkflowFilePath(Paths.GetWorkflowVersionFolderName(jobId, versionId));
        }

        public DateTime GetJobsLastUpdatedDate()
        {
            return _jobService.GetJobsLastUpdatedDate();
        }

        /// <summary>
        /// The request is limited to the app's HTTP timeout, when one is configured; a timeout gives
        /// Cancelled and no users.
        /// </summary>
        public async Task<Tuple<WebCallSuccessStatus, IList<User>>> GetUsersForWorkflowAsync(Guid jobId)
        {
            // Zero or negative means no timeout. In that case the source never cancels by itself,
            // and the call waits as long as the service does.
            var timeoutInSeconds = _appConfig.HttpRequestCancellationTimeoutInSeconds;
            // A value of 30 gives a source that cancels after 30 seconds. Leaving the using block
            // disposes the source and its internal timer.
            using (var cancellationTokenSource = timeoutInSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutInSeconds)) : new CancellationTokenSource())
            {
                try
                {
                    // The call is awaited inside the using block so the token source stays alive
                    // until the call ends. Returning the task unawaited would dispose the source
                    // too early.
                    return await _jobService.GetUsersForWorkflowAsync(jobId, cancellationTokenSource.Token);
                }
                catch (OperationCanceledException ex)
                {
                    _logger.Warn($"Getting the users for JobId=[{jobId}] timed out", ex);
                    // The user list here is null, not empty, so callers must check the status
                    // first. TaskCanceledException also lands here because it derives from
                    // OperationCanceledException.
                    return new Tuple<WebCallSuccessStatus, IList<User>>(WebCallSuccessStatus.Cancelled, null);
                }
            }
        }

        /// <summary>
        /// This takes explicit ids rather than a JobModel, so no version fallback applies.
        /// </summary>
        public bool ProcessDownloadedWorkflowFile(Guid jobId, Guid versionId, CancellationToken cancellationToken)
        {
            return _syncWorkflowFileService.ProcessDownloadedFile(jobId, versionId, cancellationToken);
        }

        /// <summary>
        /// Looks the zip up by version id alone, unlike the other file checks, which also take the
        /// job id.
        /// </summary>
        public bool WorkflowZipExists(Guid jobVersionId)
        {
            return _syncWorkflowFileService.WorkflowZipExists(jobVersionId);
        }

        private static Guid VersionIdOf(JobModel job)
        {
            // The version loaded on the model wins. A model with no JobVersionModel and
            // ActiveVersionId A resolves to A.
            return job.JobVersionModel?.VersionId ?? job.ActiveVersionId;
        }
    }
}
