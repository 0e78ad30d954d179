/*
 * Maps child step models to table rows and back, and stores, updates, reads and deletes them
 * through one of two stores: an async store whose calls take no transaction, and a synchronous
 * store that takes an optional caller transaction. Each write maps the whole list, checks every
 * mapped row, makes one bulk call, and turns a false result into a DataStoreException. Reads
 * filter by row Id, JobInstanceStepId or JobInstanceId and map the rows back. Single lookups
 * return null when no row matches. Deletes first read the matching rows and then pass them to the
 * store's delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Repositories.TableModels;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Reads and writes child steps. Every store or update first checks ids and dates, so one bad
    /// row rejects the whole list before anything is written.
    /// </summary>
    public class ChildStepRepository : IChildStepRepository
    {
        /// <summary>
        /// Used only by the Async methods, whose calls carry no transaction.
        /// </summary>
        private readonly IDataStoreAsync _dataStoreAsync;
        /// <summary>
        /// Used only by the synchronous methods, which pass the caller's transaction through to
        /// each read and write.
        /// </summary>
        private readonly IDataStore _dataStore;
        private readonly IMapper _mapper;

        public ChildStepRepository(IDataStoreAsync dataStoreAsync, IDataStore dataStore, IMapper mapper)
        {
            _dataStoreAsync = dataStoreAsync;
            _dataStore = dataStore;
            _mapper = mapper;
        }

        public async Task StoreAllAsync(IList<ChildStepModel> childStepModels)
        {
            // A null list throws here, before mapping. An empty list passes the check, because
            // there is nothing to loop over, and goes on to the insert.
            Exception.Throw.IfNull(childStepModels, nameof(childStepModels));
            var childStepTableModel = _mapper.Map<IList<ChildStepTableModel>>(childStepModels);
            // The check runs on the mapped table rows, so it sees values as they will be saved.
            CheckDataIntegrity(childStepTableModel);
            var insertResult = await _dataStoreAsync.InsertAllAsync(childStepTableModel);
            
            // A false result with no exception is turned into an exception so the caller's
            // transaction rolls back.
            if (!insertResult)
            {
                throw new DataStoreException("Unknown error saving child steps to the database");
            }
        }

        /// <summary>
        /// With a null transaction the write happens outside any caller transaction.
        /// </summary>
        public void StoreAll(IList<ChildStepModel> childSteps, IDataStoreTransaction transaction = null)
        {
            Exception.Throw.IfNull(childSteps, nameof(childSteps));
            var childStepTableModels = _mapper.Map<IList<ChildStepTableModel>>(childSteps);
            CheckDataIntegrity(childStepTableModels);
            // Mapping and checking finish before this call, so a rejected row throws before
            // anything is sent through the transaction.
            var insertResult = _dataStore.Insert(childStepTableModels, transaction);
            
            if (!insertResult)
            {
                throw new DataStoreException("Unknown error saving child steps to the database");
            }
        }

        public async Task UpdateAllAsync(IList<ChildStepModel> childStepModels)
        {
            Exception.Throw.IfNull(childStepModels, nameof(childStepModels));
            var childStepTableModels = _mapper.Map<IList<ChildStepTableModel>>(childStepModels);
            CheckDataIntegrity(childStepTableModels);
            // This follows the same order as the store path: map, check every row, then one bulk
            // update whose false result becomes an exception below.
            var result = await _dataStoreAsync.UpdateAllAsync(childStepTableModels);
            
            if (!result)
            {
                throw new DataStoreException("Unknown error updating child steps to the database");
            }
        }

        public void UpdateAll(IList<ChildStepModel> childSteps, IDataStoreTransaction transaction = null)
        {
            Exception.Throw.IfNull(childSteps, nameof(childSteps));
            var childStepTableModels = _mapper.Map<IList<ChildStepTableModel>>(childSteps);
            CheckDataIntegrity(childStepTableModels);
            // The caller's transaction reaches only the update, because the check before it does
            // not touch the store.
            var result = _dataStore.UpdateAll(childStepTableModels, transaction);
            
            if (!result)
            {
                throw new DataStoreException("Unknown error updating child steps to the database");
            }
        }

        public async Task<IList<ChildStepModel>> GetAllChildStepsAsync()
        {
            // This read has no filter, so the result holds child steps from every job instance.
            var result = await _dataStoreAsync.ReadAsync<ChildStepTableModel>();
            return _mapper.Map<IList<ChildStepModel>>(result);
        }

        public async Task<IList<ChildStepModel>> GetAllChildStepsAsync(Guid jobInstanceStepId)
        {
            // An empty Guid is not rejected here. It matches only rows whose JobInstanceStepId is
            // empty, and this class's own writes refuse to save such rows.
            var result = await _dataStoreAsync.ReadAsync<ChildStepTableModel>(step => step.JobInstanceStepId == jobInstanceStepId);
            return _mapper.Map<IList<ChildStepModel>>(result);
        }

        public async Task<ChildStepModel> GetChildStepByChildStepIdAsync(Guid childStepId)
        {
            ChildStepModel result = null;
            var childStep = (await _dataStoreAsync.ReadAsync<ChildStepTableModel>(x => x.Id == childStepId)).FirstOrDefault();

            // FirstOrDefault gives null when no row has this Id, and the method then returns null
            // without mapping.
            if (childStep != null)
            {
                result = _mapper.Map<ChildStepModel>(childStep);
            }
            
            return result;
        }
        
        public ChildStepModel GetChildStepByChildStepId(Guid childStepId, IDataStoreTransaction transaction = null)
        {
            ChildStepModel result = null;
            // When a transaction is given, this read goes through it.
            var childStep = _dataStore.Read<ChildStepTableModel>(x => x.Id == childStepId, transaction).FirstOrDefault();

            if (childStep != null)
            {
                result = _mapper.Map<ChildStepModel>(childStep);
            }
            
            return result;
        }

        /// <summary>
        /// An empty Guid throws. A run with no child steps hands an empty list to the delete.
        /// </summary>
        public async Task<bool> DeleteAllChildStepsForJobInstanceIdAsync(Guid jobInstanceId)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));
            // Rows are matched on JobInstanceId, not JobInstanceStepId, so the delete covers child
            // steps under every step of that job instance.
            var childSteps = await _dataStoreAsync.ReadAsync<ChildStepTableModel>(x => x.JobInstanceId == jobInstanceId);
            return await _dataStoreAsync.DeleteAsync(childSteps);
        }
        
        public bool DeleteAllChildStepsForJobInstanceId(Guid jobInstanceId, IDataStoreTransaction transaction = null)
        {
            Exception.Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));
            var childSteps = _dataStore.Read<ChildStepTableModel>(x => x.JobInstanceId == jobInstanceId, transaction);
            // The read and the delete both go through the same transaction argument.
            return _dataStore.Delete(childSteps, transaction);
        }

        /// <summary>
        /// Rejects an empty Id or JobInstanceStepId, a null Updated, or an Updated of
        /// DateTime.MinValue, which is what an unset date reads as.
        /// </summary>
        private void CheckDataIntegrity(ChildStepTableModel childStepTableModel)
        {
            Exception.Throw.IfNullOrEmptyGuid(childStepTableModel.Id, nameof(childStepTableModel.Id));
            Exception.Throw.IfNullOrEmptyGuid(childStepTableModel.JobInstanceStepId, nameof(childStepTableModel.JobInstanceStepId));
            Exception.Throw.IfNull(childStepTableModel.Updated, nameof(childStepTableModel.Updated));
            // Because default(DateTime) equals DateTime.MinValue, an Updated value that was never
            // set fails here even though it is not null.
            Exception.Throw.IfConditionTrue(childStepTableModel.Updated == DateTime.MinValue, nameof(childStepTableModel.Updated), "Invalid DateTime");
        }

        private void CheckDataIntegrity(IList<ChildStepTableModel> childStepTableModels)
        {
            // The first row that fails throws and ends the loop, so later rows are not checked.
            // For example, if the second of three rows has an empty Id, the throw names Id, the
            // third row is never examined, and no store call is made.
            foreach (var childStepTableModel in childStepTableModels)
            {
                CheckDataIntegrity(childStepTableModel);
            }
        }
    }
}
