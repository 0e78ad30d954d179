namespace WorkfloPlus.Core.Services
{
	/// <summary>
	/// Manages downloaded workflow files per job id and version id pair. WorkflowZipExists only
	/// needs the version id and is also true for a partial download, so use WorkflowFileExists to
	/// tell whether a job is fully downloaded. ProcessDownloadedFile is synchronous and returns
	/// false when cancelled, so callers must check the result instead of expecting an exception.
	/// CancelAsync returns false when nothing was cancelled.
	/// </summary>
	public interface ISyncWorkflowFileService
	{
		/// <summary>
		/// Processes a downloaded file for a job
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="versionId"></param>
		/// <param name="cancellationToken"></param>
		/// <returns>True if processed, false if cancelled</returns>
		bool ProcessDownloadedFile(System.Guid jobId, System.Guid versionId, System.Threading.CancellationToken cancellationToken);

		/// <summary>
		/// Download latest job model for given job
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="jobVersionId"></param>
		/// <returns></returns>
		System.Threading.Tasks.Task DownloadAsync(System.Guid jobId, System.Guid jobVersionId);

		/// <summary>
		/// Cancels the download of a job version
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="jobVersionId"></param>
		/// <returns>True if cancelled, false otherwise</returns>
		System.Threading.Tasks.Task<bool> CancelAsync(System.Guid jobId, System.Guid jobVersionId);

		/// <summary>
		/// Get whether a job version is downloading
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="jobVersionId"></param>
		/// <returns></returns>
		System.Threading.Tasks.Task<bool> IsDownloadingAsync(System.Guid jobId, System.Guid jobVersionId);

		/// <summary>
		/// Tells whether a job has been downloaded
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="jobVersionId"></param>
		/// <returns></returns>
		bool WorkflowFileExists(System.Guid jobId, System.Guid jobVersionId);

		/// <summary>
		/// Get a xml file path for a given job id and version id
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="versionId"></param>
		/// <returns></returns>
		string GetWorkflowXmlFilePath(System.Guid jobId, System.Guid versionId);

		/// <summary>
		/// Returns whether a workflow file zip exists (could be either a partially downloaded file or a fully downloaded file
		/// </summary>
		/// <param name="jobVersionId"></param>
		/// <returns></returns>
		bool WorkflowZipExists(System.Guid jobVersionId);
	}
}
