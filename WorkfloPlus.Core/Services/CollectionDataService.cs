/*
 * Passes each collection query straight to the injected collection data repository and returns its
 * task unawaited, so the service adds no checks, caching or state and any failure comes from the
 * repository.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkfloPlus.Core.Repositories;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Answers collection queries from the collection data repository.
    /// </summary>
    public class CollectionDataService : ICollectionDataService
    {
        private readonly ICollectionDataRepository _collectionDataRepository;

        public CollectionDataService(ICollectionDataRepository collectionDataRepository)
        {
            _collectionDataRepository = collectionDataRepository;
        }

        public Task<IList<object>> GetCollectionDataAsync(string collectionId)
        {
            return _collectionDataRepository.GetCollectionDataAsync(collectionId);
        }

        /// <summary>
        /// For a single-row lookup, collectionId, columnName and searchValue are handed on in the
        /// same order; what comes back when nothing matches is up to the repository.
        /// </summary>
        public Task<object> GetCollectionDataRowAsync(string collectionId, string columnName, string searchValue)
        {
            return _collectionDataRepository.GetCollectionDataRowAsync(collectionId, columnName, searchValue);
        }

        public Task<IList<object>> GetCollectionDataRowsAsync(string collectionId, string columnName, string searchValue)
        {
            return _collectionDataRepository.GetCollectionDataRowsAsync(collectionId, columnName, searchValue);
        }

        /// <summary>
        /// Takes the same three filters as the row queries but yields only a count.
        /// </summary>
        public Task<int> GetCollectionDataCountAsync(string collectionId, string columnName, string searchValue)
        {
            return _collectionDataRepository.GetCollectionDataCountAsync(collectionId, columnName, searchValue);
        }
    }
}
