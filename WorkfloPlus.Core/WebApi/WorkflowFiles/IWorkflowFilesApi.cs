/*
 * Downloads a job version's workflow file, or fetches its download URL, returning each result as a
 * GetApiResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.WebApi.WorkflowFiles
{
	public interface IWorkflowFilesApi
	{
		/// <summary>
		/// The result's payload is a bool, not the file contents.
		/// </summary>
		Task<GetApiResult<bool>> DownloadFileAsync(Guid jobId, Guid versionId, CancellationToken cancellationToken);

		Task<GetApiResult<string>> GetDownloadUrlFromApiAsync(Guid jobId, Guid versionId, CancellationToken cancellationToken);
	}
}
