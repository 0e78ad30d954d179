using Cyriro.Mobile.Models.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Reports upload progress of job instance sync tasks; sizes are in bytes.
	/// </summary>
	public interface IUploadController
	{
		/// <summary>
		/// Gets the number of bytes of data that are to be synchronized to the platform for a specific job instance
		/// </summary>
		Task<long> GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(Guid jobInstanceId);

		/// <summary>
		/// Gets the number of bytes of data that are to be synchronized to the platform for all job instances
		/// </summary>
		Task<long> GetOutstandingSyncTasksFileSizeAsync();

		/// <summary>
		/// Returns if a particular job instance has been synchronized to the platform or not
		/// </summary>
		Task<bool> HasJobInstanceSynchronizedAsync(Guid jobInstanceId);

		/// <summary>
		/// Gets if there are syncing tasks that have not yet been completed and uploaded to the platform or not
		/// </summary>
		Task<bool> HasOutstandingSyncTasksAsync();

		/// <summary>
		/// Gets a list of all job instances id's of tasks that need to be syncronised
		/// </summary>
		Task<IList<Guid>> GetJobInstancesWithOutstandingSyncTasksAsync();

		/// <summary>
		/// Gets a task sync summary for the given job instance
		/// </summary>
		Task<SyncTaskSummary> GetSyncTaskSummaryForJobInstanceIdAsync(Guid jobInstanceId);

		/// <summary>
		/// Gets a dictionary containing key (job instance id) value (job sync summary) for all job instances that have outstanding sync tasks
		/// </summary>
		Task<IDictionary<Guid, SyncTaskSummary>> GetSyncTaskSummariesForAllOutstandingJobInstances();
	}
}
