/*
 * Contract for asynchronous lookups in a collection named by its id: all rows, the first or all
 * rows whose column matches a search value, or how many match.
 */
using Cyriro.TextRenderer.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyriro.TextRenderer.Data
{
    public interface ICollectionDataQuery
    {
        Task<IList<object>> GetCollectionDataAsync(string collectionId);
        Task<object> GetCollectionDataRowAsync(string collectionId, string columnName, string searchValue);
        Task<IList<object>> GetCollectionDataRowsAsync(string collectionId, string columnName, string searchValue);
        Task<int> GetCollectionDataCountAsync(string collectionId, string columnName, string searchValue);
    }
}
