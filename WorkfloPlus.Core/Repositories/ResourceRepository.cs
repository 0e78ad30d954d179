/*
 * Stores and reads resource records, each tied to a job instance, converting between ResourceModel
 * and ResourceTableModel. Writes and deletes come in pairs: an async version on IDataStoreAsync,
 * and a synchronous version on IDataStore that takes an optional transaction so it can join the
 * caller's other writes. Every public method checks its argument with a Throw helper before
 * touching the store.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Resource;
using WorkfloPlus.Core.Repositories.TableModels;
using System;

namespace WorkfloPlus.Core.Repositories {
	public class ResourceRepository : IResourceRepository {
		private readonly IDataStoreAsync _dataStoreAsync;
		private readonly IDataStore _dataStore;
		private readonly IMapper _mapper;

		public ResourceRepository(IDataStoreAsync dataStoreAsync, IDataStore dataStore, IMapper mapper) {
			_dataStoreAsync = dataStoreAsync;
			_dataStore = dataStore;
			_mapper = mapper;
		}

		public async Task<bool> CreateOrUpdateAsync(ResourceModel resourceModel) {
			Throw.IfNull(resourceModel, nameof(resourceModel));

			var resourceTableModel = _mapper.Map<ResourceTableModel>(resourceModel);

			return await _dataStoreAsync.InsertOrUpdateAsync(resourceTableModel);
		}

        public bool CreateOrUpdate(ResourceModel resourceModel, IDataStoreTransaction transaction = null) {
			Throw.IfNull(resourceModel, nameof(resourceModel));

			var resourceTableModel = _mapper.Map<ResourceTableModel>(resourceModel);

			// The caller's transaction is passed through, so this write commits or rolls back
			// together with the other work in that transaction.
			return _dataStore.InsertOrUpdate(resourceTableModel, transaction);
		}

		public async Task<ResourceModel> GetResourceIfExistsAsync(Guid resourceId) {
			Throw.IfNullOrEmptyGuid(resourceId, nameof(resourceId));

			// This stays null when no row has that id, so callers get null instead of an
			// exception.
			ResourceModel resourceModel = null;

			var resourceTableModel = await _dataStoreAsync.FindAsync<ResourceTableModel>(resourceId);
			if (resourceTableModel != null) {
				resourceModel = _mapper.Map<ResourceModel>(resourceTableModel);
			}

			return resourceModel;
		}

		public async Task<bool> DeleteAllResourcesForJobInstanceIdAsync(Guid jobInstanceId) {
			Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));

		    // The matching rows are read first because the delete takes row objects, not a
		    // predicate. If nothing matches, an empty set is passed to the delete.
		    var resourceTableModels = await _dataStoreAsync.ReadAsync<ResourceTableModel>(x => x.JobInstanceId == jobInstanceId);

            return await _dataStoreAsync.DeleteAsync(resourceTableModels);
		}

		public bool DeleteAllResourcesForJobInstanceId(Guid jobInstanceId, IDataStoreTransaction transaction = null) {
			Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));

			// The read uses the same transaction as the delete, so both see the same state of the
			// store.
			var resourceTableModels = _dataStore.Read<ResourceTableModel>(x => x.JobInstanceId == jobInstanceId, transaction);

			return _dataStore.Delete(resourceTableModels, transaction);
		}

		public async Task<IList<ResourceModel>> GetResourcesForJobInstanceIdAsync(Guid jobInstanceId) {
			Throw.IfNullOrEmptyGuid(jobInstanceId, nameof(jobInstanceId));

			var resourceTableModels = await _dataStoreAsync.ReadAsync<ResourceTableModel>(x => x.JobInstanceId == jobInstanceId);
			
			// If the job instance has no resources, this returns an empty list, not null.
			return _mapper.Map<IList<ResourceModel>>(resourceTableModels);
		}
	}
}
