/*
 * Declares how jobs are pulled down from the server: either the full list of workflows, or one
 * workflow version for a given job. Each result is wrapped in a GetApiResult.
 */
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core.Services
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using System.Threading;
	using Cyriro.Mobile.Models.Job;

	public interface ISyncJobService
	{
		/// <summary>
		/// Sync down all jobs
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		Task<GetApiResult<IEnumerable<MyWorkflow>>> Sync(CancellationToken cancellationToken);

		/// <summary>
		/// Fetches the single workflow version identified by versionId for the given job model.
		/// </summary>
		Task<GetApiResult<MyWorkflow>> DownloadJobVersion(JobModel jobModel, Guid versionId, CancellationToken cancellationToken);
	}
}
