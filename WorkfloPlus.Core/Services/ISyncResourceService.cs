namespace WorkfloPlus.Core.Services
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	/// <summary>
	/// Queues captured resources for upload per job instance. It exposes the same outstanding-task
	/// queries as ISyncJobInstanceService, so checking whether a job instance is fully synchronized
	/// takes a call to both services. The resource id and its owning job instance id are passed
	/// separately so outstanding work can be grouped by job instance.
	/// </summary>
	public interface ISyncResourceService
	{
		/// <summary>
		/// Enqueue task to upload resource to the server
		/// </summary>
		/// <param name="resourceId">Resource id</param>
		/// <param name="jobInstanceId">Job instance id that the resource belongs to</param>
		/// <returns></returns>
		Task SyncUploadResourceAsync(
			Guid resourceId,
			Guid jobInstanceId);

		/// <summary>
		/// Check if there are any remaining resource upload tasks and re-queue the sync queue if there are any remaining
		/// </summary>
		Task RequeueResourceUploadSyncQueueServiceIfHasOutstandingSyncTasksAsync();

		/// <summary>
		/// Check if a job instance has synchronized
		/// </summary>
		/// <param name="jobInstanceId"></param>
		/// <returns></returns>
		Task<bool> HasJobInstanceSynchronizedAsync(
			Guid jobInstanceId);

		/// <summary>
		/// Check if there are outstanding sync tasks
		/// </summary>
		/// <returns></returns>
		Task<bool> HasOutstandingSyncTasksAsync();

		/// <summary>
		/// Get job instances that have outstanding sync tasks
		/// </summary>
		/// <returns>List of the job instances that have outstanding sync tasks</returns>
		Task<IEnumerable<Guid>> GetJobInstancesWithOutstandingSyncTasksAsync();

		/// <summary>
		/// Get the data size of all of the outstanding sync tasks for a job instance
		/// </summary>
		/// <param name="jobInstanceId">Job instance id</param>
		/// <returns></returns>
		Task<long> GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(Guid jobInstanceId);

		/// <summary>
		/// Get the data size of all of the outstanding sync tasks
		/// </summary>
		/// <returns></returns>
		Task<long> GetOutstandingSyncTasksFileSizeAsync();
	}
}
