/*
 * Extends ICollectionDataQuery with three operations: creating collection data from a model and a
 * list of objects, dropping that data by collection id, and checking whether a named table exists.
 */
using Cyriro.TextRenderer.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;

namespace WorkfloPlus.Core.Repositories
{
    public interface ICollectionDataRepository : ICollectionDataQuery
    {
        Task CreateCollectionDataAsync(CollectionModel collectionModel, IList<object> collectionData);

		Task<bool> DropCollectionDataAsync(string collectionId);

		Task<bool> CheckTableExistsAsync(string tableName);
    }
}
