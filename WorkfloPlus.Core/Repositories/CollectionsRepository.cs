/*
 * Converts collection models to table rows with AutoMapper and saves them through one of two data
 * store interfaces. StoreAsync, the reads and DeleteAsync use the asynchronous store, while Store
 * uses the synchronous one so it can join a caller's transaction. Both writes go through
 * InsertOrUpdate rather than a plain insert.
 */
using AutoMapper;
using Cyriro.Mobile.Components.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkfloPlus.Core.Repositories.TableModels;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;

namespace WorkfloPlus.Core.Repositories
{
    public class CollectionsRepository : ICollectionsRepository
    {
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IDataStore _dataStore;
        private readonly IMapper _mapper;

        public CollectionsRepository(IDataStoreAsync dataStoreAsync, IDataStore dataStore, IMapper mapper)
        {
            _dataStoreAsync = dataStoreAsync;
            _dataStore = dataStore;
            _mapper = mapper;
        }

        public async Task StoreAsync(CollectionModel collectionModel)
        {
            var collection = _mapper.Map<CollectionTableModel>(collectionModel);
            await _dataStoreAsync.InsertOrUpdateAsync(collection);
        }

        /// <summary>
        /// The optional transaction lets this write be grouped with the caller's other operations;
        /// the default null is handed to InsertOrUpdate unchanged.
        /// </summary>
        public void Store(CollectionModel collectionModel, IDataStoreTransaction transaction = null)
        {
            var collection = _mapper.Map<CollectionTableModel>(collectionModel);
            _dataStore.InsertOrUpdate(collection, transaction);
        }

        public async Task<IEnumerable<CollectionModel>> GetAllCollectionModelsAsync()
        {
            var collectionTables = await _dataStoreAsync.ReadAsync<CollectionTableModel>();
            return _mapper.Map<IEnumerable<CollectionModel>>(collectionTables);
        }

        public async Task<CollectionModel> GetCollectionModelAsync(string collectionId)
        {
            // The store filters on CollectionId. If several rows share the id, FirstOrDefault
            // keeps the first, and when none match the mapper receives null.
            var collectionTables = await _dataStoreAsync.ReadAsync<CollectionTableModel>(x => x.CollectionId == collectionId);
            var collection = collectionTables.FirstOrDefault();
            return _mapper.Map<CollectionModel>(collection);
        }

        public async Task<bool> DeleteAsync(CollectionModel collectionModel)
        {
            // The model is mapped back to a table row so the store can match the row to remove;
            // the store's bool is returned as is.
            var collection = _mapper.Map<CollectionTableModel>(collectionModel);
            return await _dataStoreAsync.DeleteAsync(collection);
        }
    }
}
