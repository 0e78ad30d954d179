using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.Services
{
	/// <summary>
	/// Contract for keeping job instances in step with the server. Sync and SyncSuggestionsAsync
	/// pull server state, while the state-change methods only enqueue upload tasks. Callers should
	/// not treat a completed enqueue task as proof that the server has the change;
	/// HasJobInstanceSynchronizedAsync and HasOutstandingSyncTasksAsync are the ways to check that.
	/// The two size methods report outstanding data as a long, so totals past the int range are
	/// still representable.
	/// </summary>
	public interface ISyncJobInstanceService
	{
		/// <summary>
		/// Sync the in progress jobs with the server
		/// </summary>
		/// <param name="cancellationToken">Sync cancellation token</param>
		/// <returns>Web api result of in progress jobs</returns>
		Task<GetApiResult<IEnumerable<JobModel>>> Sync(CancellationToken cancellationToken);

		/// <summary>
		/// Sync the job suggestions with the server
		/// </summary>
		/// <param name="cancellationToken">Sync cancellation token</param>
		/// <returns>Web api result of job suggestions</returns>
		Task<GetApiResult<IEnumerable<JobSuggestionModel>>> SyncSuggestionsAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Enqueue a task to create the job instance on the server
		/// </summary>
		/// <param name="jobInstanceId">Job instance id</param>
		/// <returns></returns>
		Task JobInstanceCreated(Guid jobInstanceId);

		/// <summary>
		/// Enqueue a task to abandon the job instance on the server
		/// </summary>
		/// <param name="jobInstanceId">Job instance id</param>
		/// <returns></returns>
		Task JobInstanceAbandoned(Guid jobInstanceId);

		/// <summary>
		/// Enqueue a task to update pause status on the server
		/// </summary>
		/// <param name="jobInstanceId">Job instance id</param>
		/// <returns></returns>
		Task JobInstancePaused(Guid jobInstanceId);

		/// <summary>
		/// Enqueue a task to update resume status on the server
		/// </summary>
		/// <param name="jobInstanceId">Job instance id</param>
		/// <returns></returns>
		Task JobInstanceResumed(Guid jobInstanceId);

		/// <summary>
		/// Enqueue a task to update completed status on the server
		/// </summary>
		/// <param name="jobInstanceId">Job instance id</param>
		/// <returns></returns>
		Task JobInstanceCompleted(Guid jobInstanceId);

		/// <summary>
		/// Enqueue a task to update the job instance status on the server
		/// </summary>
		/// <param name="jobInstanceStepId">Job instance step id</param>
		/// <returns></returns>
		Task StepStarted(Guid jobInstanceStepId);

		/// <summary>
		/// Enqueue a task to update the job instance status on the server
		/// </summary>
		/// <param name="jobInstanceStepId">Job instance step id</param>
		/// <returns></returns>
		Task StepCompleted(Guid jobInstanceStepId);

		/// <summary>
		/// Enqueue a task to update the cancelled status on the server
		/// </summary>
		/// <param name="jobInstanceId">Job instance id</param>
		/// <returns></returns>
		Task StepsCancelled(Guid jobInstanceId);

		/// <summary>
		/// Check if there are any remaining job instance sync tasks and re-queue the sync queue if there are any remaining
		/// </summary>
		Task RequeueJobInstanceUploadSyncSyncQueueServiceIfHasOutstandingSyncTasksAsync();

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
