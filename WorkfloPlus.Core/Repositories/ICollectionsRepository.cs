/*
 * Declares storage of collection models: storing in async or transactional synchronous form,
 * listing them all, fetching one by collection id, and deleting.
 */
using Cyriro.Mobile.Components.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;

namespace WorkfloPlus.Core.Repositories
{
    public interface ICollectionsRepository
    {
		Task StoreAsync(CollectionModel collectionModel);

		void Store(CollectionModel collectionModel, IDataStoreTransaction transaction = null);

		Task<IEnumerable<CollectionModel>> GetAllCollectionModelsAsync();

        Task<CollectionModel> GetCollectionModelAsync(string collectionId);

        Task<bool> DeleteAsync(CollectionModel collectionModel);
    }
}
