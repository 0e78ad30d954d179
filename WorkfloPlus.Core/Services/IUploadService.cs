/*
 * Exposes one query that summarises the outstanding sync tasks of each job instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Sync;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;
using WorkfloPlus.Core.WebApi.Resource;

namespace WorkfloPlus.Core.Services
{
	public interface IUploadService
	{
		/// <summary>
		/// The result is keyed by job instance id, so each instance has at most one summary.
		/// </summary>
		Task<IDictionary<Guid, SyncTaskSummary>> GetSyncTaskSummariesForAllOutstandingJobInstancesAsync();
	}
}
