using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Interface for managing job
	/// </summary>
	public interface IJobController
	{
		/// <summary>
		/// Returns the jobs available to the signed-in user.
		/// </summary>
		Task<IEnumerable<JobModel>> GetAllJobsAsync();

		/// <summary>
		/// A null versionId leaves the version choice to the implementation rather than naming one.
		/// </summary>
		Task<JobModel> GetJobByJobIdAsync(Guid jobId, Guid? versionId);

		Task<IEnumerable<JobInstanceModel>> GetAllJobInstancesAsync();

		Task<JobInstanceModel> GetJobInstanceByJobInstanceIdAsync(Guid jobInstanceId);

		/// <summary>
		/// The scheduled job and task ids link the new instance to scheduler entries (null for an
		/// unscheduled job); metadata is optional and may be null.
		/// </summary>
		Task<JobInstanceModel> CreateJobInstanceAsync(JobModel jobModel, string jobInstanceName, string scheduledJobId = null, string scheduledTaskId = null, IDictionary<string, string> jobMetadata = null);

		Task StartWorkflowFileDownloadingAsync(JobModel job);

		/// <summary>
		/// Returns whether a download for this job was found and cancelled.
		/// </summary>
		Task<bool> CancelWorkflowFileDownloadAsync(JobModel job);

		Task<JobVersionStatus> WorkflowFileStatusAsync(JobModel job);

		/// <summary>
		/// Returns false when the version could not be downloaded; honours the cancellation token.
		/// </summary>
		Task<bool> DownloadJobVersionAsync(JobModel job, Guid? versionId, CancellationToken cancellationToken);

		string GetWorkflowFilePath(Guid jobId, Guid versionId);

		DateTime GetJobsLastUpdatedDate();

		Task<Tuple<WebCallSuccessStatus, System.Collections.Generic.IList<User>>> GetUsersForWorkflowAsync(Guid jobId);

		/// <summary>
		/// Unpacks a downloaded workflow file for the given job version; returns whether processing
		/// succeeded.
		/// </summary>
		bool ProcessDownloadedWorkflowFile(Guid jobId, Guid versionId, CancellationToken cancellationToken);

        /// <summary>
        /// Keyed by job version id, not job id.
        /// </summary>
        bool WorkflowZipExists(Guid jobVersionId);
	}
}
