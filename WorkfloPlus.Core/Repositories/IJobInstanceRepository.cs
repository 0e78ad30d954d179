/*
 * Declares storage of job instance models. Store, delete, update, get-all and get-by-id each come
 * in an async form and a synchronous form that takes an optional transaction. The store, delete
 * and update methods report success as a bool. The unfinished, finished and synced filters exist
 * only as async queries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Job;

namespace WorkfloPlus.Core.Repositories
{
	/// <summary>
	/// Interface for storing and querying job instance models
	/// </summary>
	public interface IJobInstanceRepository
	{
		Task<bool> StoreAsync(JobInstanceModel jobInstance);

		bool Store(JobInstanceModel jobInstance, IDataStoreTransaction transaction = null);

		Task<bool> DeleteAsync(JobInstanceModel jobInstance);

		bool Delete(JobInstanceModel jobInstance, IDataStoreTransaction transaction = null);

		Task<bool> UpdateAsync(JobInstanceModel jobInstance);

		bool Update(JobInstanceModel jobInstance, IDataStoreTransaction transaction = null);

		Task<IEnumerable<JobInstanceModel>> GetAllJobInstancesAsync();

		IEnumerable<JobInstanceModel> GetAllJobInstances(IDataStoreTransaction transaction = null);

		Task<IEnumerable<JobInstanceModel>> GetUnfinishedJobInstancesAsync();

		Task<IEnumerable<JobInstanceModel>> GetFinishedJobInstancesAsync();

		Task<JobInstanceModel> GetJobInstanceByJobInstanceIdAsync(Guid jobInstanceId);

		JobInstanceModel GetJobInstanceByJobInstanceId(Guid jobInstanceId, IDataStoreTransaction transaction = null);

		Task<IEnumerable<JobInstanceModel>> GetAllSyncedJobInstancesAsync();

		/// <summary>
		/// Takes a job instance id and returns a plain Task, so the caller gets no outcome back.
		/// </summary>
		Task JobInstanceSyncTaskCompleted(Guid jobInstanceId);
	}
}
