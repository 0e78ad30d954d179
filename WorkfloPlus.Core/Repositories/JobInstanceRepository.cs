/*
 * Persists and reads job instances, mapping each JobInstanceModel to a JobInstanceTableModel with
 * AutoMapper before each insert, update and delete. Inserts and updates first pass the mapped row
 * through CheckDataIntegrity, which needs a non-empty JobId, Id and Name, while deletes check only
 * the model's JobInstanceId. Each write has an asynchronous form on IDataStoreAsync and a
 * synchronous form on IDataStore that can join a caller's transaction. List queries hand their
 * rows to GetJobInstancesFilteredByAccessPermissions instead of mapping them directly, whereas the
 * single-instance lookups map without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Error;
using Cyriro.Mobile.Components.Data;
using AutoMapper;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.Repositories.TableModels;
using JobStatus = WorkfloPlus.Core.Job.JobStatus;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

namespace WorkfloPlus.Core.Repositories
{
    public partial class JobInstanceRepository : IJobInstanceRepository
    {
        /// <summary>
        /// Backs the Task-returning methods. JobInstanceSyncTaskCompleted is the exception: it
        /// reads through _dataStore and only writes through this store.
        /// </summary>
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IDataStore _dataStore;
        private readonly IMapper _mapper;

        public JobInstanceRepository(
            IDataStoreAsync dataStoreAsync,
            IDataStore dataStore,
            IMapper mapper)
        {
            _dataStoreAsync = dataStoreAsync;
            _dataStore = dataStore;
            _mapper = mapper;
        }

        #region Insert

        /// <summary>
        /// Store an instance of a <see cref="JobInstanceModel"/>.
        /// </summary>
        /// <param name="jobInstance">The <see cref="JobInstanceModel"/> instance to store.</param>
        public Task<bool> StoreAsync(JobInstanceModel jobInstance)
        {
            // StoreAsync is not marked async. A null argument or a failed integrity check
            // therefore throws straight to the caller instead of being captured in the returned
            // Task, which carries the bool from InsertAsync.
            Exception.Throw.IfNull(jobInstance, nameof(jobInstance));
            var jobInstanceTable = _mapper.Map<JobInstanceTableModel>(jobInstance);
            // Validation runs on the mapped row rather than the model, so it checks the values
            // that will actually be written.
            CheckDataIntegrity(jobInstanceTable);

            return _dataStoreAsync.InsertAsync(jobInstanceTable);
        }

        /// <summary>
        /// Store an instance of a <see cref="JobInstanceModel"/>.
        /// </summary>
        /// <param name="jobInstance">The <see cref="JobInstanceModel"/> instance to store.</param>
        /// <param name="transaction">(Optional) The transaction to add this operation to.</param>
        public bool Store(JobInstanceModel jobInstance, IDataStoreTransaction transaction = null)
        {
            Exception.Throw.IfNull(jobInstance, nameof(jobInstance));
            var jobInstanceTable = _mapper.Map<JobInstanceTableModel>(jobInstance);
            CheckDataIntegrity(jobInstanceTable);

            // This is a plain Insert, not insert-or-update, so an instance whose Id already exists
            // is left to the data store to accept or reject.
            return _dataStore.Insert(jobInstanceTable, transaction);
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes an instance of <see cref="JobInstanceModel"/>.
        /// </summary>
        /// <param name="jobInstance">The <see cref="JobInstanceModel"/> instance to delete.</param>
        public async Task<bool> DeleteAsync(JobInstanceModel jobInstance)
        {
            Exception.Throw.IfNull(jobInstance, nameof(jobInstance));
            // Deletes skip CheckDataIntegrity and need only a non-empty instance id, so a model
            // with an empty Name or JobId can still be removed.
            Exception.Throw.IfNullOrEmptyGuid(jobInstance.JobInstanceId, nameof(jobInstance.JobInstanceId));

            var jobInstanceTable = _mapper.Map<JobInstanceTableModel>(jobInstance);
            return await _dataStoreAsync.DeleteAsync(jobInstanceTable);
        }

        /// <summary>
        /// Deletes an instance of <see cref="JobInstanceModel"/>.
        /// </summary>
        /// <param name="jobInstance">The <see cref="JobInstanceModel"/> instance to delete.</param>
        /// <param name="transaction">(Optional) The transaction to add this operation to.</param>
        public bool Delete(JobInstanceModel jobInstance, IDataStoreTransaction transaction = null)
        {
            Exception.Throw.IfNull(jobInstance, nameof(jobInstance));
            Exception.Throw.IfNullOrEmptyGuid(jobInstance.JobInstanceId, nameof(jobInstance.JobInstanceId));

            var jobInstanceTable = _mapper.Map<JobInstanceTableModel>(jobInstance);
            return _dataStore.Delete(jobInstanceTable, transaction);
        }

        #endregion

        #region Update

        /// <summary>
        /// Update an instance of <see cref="JobInstanceModel"/>.
        /// </summary>
        /// <param name="jobInstance">The <see cref="JobInstanceModel"/> instance to update.</param>
        public async Task<bool> UpdateAsync(JobInstanceModel jobInstance)
        {
            Exception.Throw.IfNull(jobInstance, nameof(jobInstance));
            
            var jobInstanceTable = _mapper.Map<JobInstanceTableModel>(jobInstance);
            // Updates are validated the same way as inserts, so an update cannot set JobId, Id or
            // Name to empty.
            CheckDataIntegrity(jobInstanceTable);

            return await _dataStoreAsync.UpdateAsync(jobInstanceTable);
        }

        /// <summary>
        /// Update an instance of <see cref="JobInstanceModel"/>.
        /// </summary>
        /// <param name="jobInstance">The <see cref="JobInstanceModel"/> instance to update.</param>
        /// <param name="transaction">(Optional) The transaction to add this operation to.</param>
        public bool Update(JobInstanceModel jobInstance, IDataStoreTransaction transaction = null)
        {
            Exception.Throw.IfNull(jobInstance, nameof(jobInstance));

            var jobInstanceTable = _mapper.Map<JobInstanceTableModel>(jobInstance);
            CheckDataIntegrity(jobInstanceTable);

            return _dataStore.Update(jobInstanceTable, transaction);
        }

        #endregion

        #region Read

        public async Task<IEnumerable<JobInstanceModel>> GetAllJobInstancesAsync()
        {
            var jobInstances = await _dataStoreAsync.ReadAsync<JobInstanceTableModel>();

            return GetJobInstancesFilteredByAccessPermissions(jobInstances);
        }

        public async Task<IEnumerable<JobInstanceModel>> GetUnfinishedJobInstancesAsync()
        {
            var jobInstances =
                await _dataStoreAsync.ReadAsync<JobInstanceTableModel>(x => x.Status >= JobStatus.QUEUED
                                                                            && x.Status < JobStatus.COMPLETED);
            return GetJobInstancesFilteredByAccessPermissions(jobInstances);
        }

        public async Task<IEnumerable<JobInstanceModel>> GetFinishedJobInstancesAsync()
        {
            var jobInstances =
                await _dataStoreAsync.ReadAsync<JobInstanceTableModel>(x => x.Status >= JobStatus.COMPLETED
                                                                            || x.Status == JobStatus.PAUSED);

            return GetJobInstancesFilteredByAccessPermissions(jobInstances);
        }

        public async Task<JobInstanceModel> GetJobInstanceByJobInstanceIdAsync(Guid jobInstanceId)
        {
            JobInstanceModel jobInstanceModel = null;
            // SingleOrDefault gives null when no row has this Id and throws
            // InvalidOperationException if more than one does. In the null case mapping is skipped
            // and null is returned.
            var jobInstance = (await _dataStoreAsync.ReadAsync<JobInstanceTableModel>(
                x => x.Id == jobInstanceId)).SingleOrDefault();

            if (jobInstance != null)
            {
                jobInstanceModel = _mapper.Map<JobInstanceModel>(jobInstance);
            }
            return jobInstanceModel;
        }

        public JobInstanceModel GetJobInstanceByJobInstanceId(Guid jobInstanceId, IDataStoreTransaction transaction = null)
        {
            JobInstanceModel jobInstanceModel = null;
            // Same lookup as the async version, but it reads through the given transaction, if
            // any, and returns null when no row matches.
            var jobInstance = _dataStore.Read<JobInstanceTableModel>(
                x => x.Id == jobInstanceId,
                transaction).SingleOrDefault();

            if (jobInstance != null)
            {
                jobInstanceModel = _mapper.Map<JobInstanceModel>(jobInstance);
            }
            return jobInstanceModel;
        }
        #endregion

        public async Task<IEnumerable<JobInstanceModel>> GetAllSyncedJobInstancesAsync()
        {
            var jobInstances =
                await _dataStoreAsync.ReadAsync<JobInstanceTableModel>(ji => ji.HasSynced);

            return GetJobInstancesFilteredByAccessPermissions(jobInstances);
        }

        public async Task JobInstanceSyncTaskCompleted(Guid jobInstanceId)
        {
            // The row is read synchronously through _dataStore, even though the update below is
            // awaited on _dataStoreAsync.
            var jobInstance = _dataStore
                .Read<JobInstanceTableModel>(ji => ji.Id == jobInstanceId).SingleOrDefault();

            // The lifted ! yields true only when a row exists and HasSynced is false. A missing
            // row gives null, which ?? turns into false, and an already-synced row gives false, so
            // that row is not written again.
            if (!jobInstance?.HasSynced ?? false)
            {
                jobInstance.HasSynced = true;
                // Mark as synced so that we don't try and process this job again
                await _dataStoreAsync.UpdateAsync(jobInstance);
            }
        }

        #region Private Methods

        private void CheckDataIntegrity(JobInstanceTableModel jobInstanceTableModel)
        {
            // These three fields are the only ones validated before an insert or an update.
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceTableModel.JobId, nameof(jobInstanceTableModel.JobId));
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceTableModel.Id, nameof(jobInstanceTableModel.Id));
            Exception.Throw.IfNullOrEmpty(jobInstanceTableModel.Name, nameof(jobInstanceTableModel.Name));
        }

        #endregion
    }
}
