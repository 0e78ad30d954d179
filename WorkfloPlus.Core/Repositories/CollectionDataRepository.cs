/*
 * Turns an in-memory collection into a SQLite table named after the collection id, and reads it
 * back. CreateCollectionDataAsync builds one SQL script that holds a CREATE TABLE IF NOT EXISTS
 * and INSERT rows, and sends it to the collections store in chunks. The query methods pass a table
 * name and a column equality filter to the same store. Every identifier and value is wrapped in
 * double quotes after EscapeQuotes doubles any quote inside it. Each public method rejects null or
 * empty arguments before it touches the store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.TextRenderer.Data;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;

namespace WorkfloPlus.Core.Repositories
{
    public class CollectionDataRepository : ICollectionDataRepository, ICollectionDataQuery
    {
        private readonly ICollectionsDataStore _collectionsDataStore;

        public CollectionDataRepository(ICollectionsDataStore collectionsDataStore)
        {
            _collectionsDataStore = collectionsDataStore;
        }

        public async Task CreateCollectionDataAsync(CollectionModel collectionModel, IList<object> collectionData)
        {
            Exception.Throw.IfNull(collectionModel, nameof(collectionModel));
            Exception.Throw.IfNull(collectionData, nameof(collectionData));
            
            var collectionId = collectionModel.CollectionId.ToString();
            // Header names become the column list in the order given, and the table is declared
            // without column types. A header a"b becomes "a""b".
            var columnsArray = collectionModel.HeaderNames.Select(x => EscapeQuotes(x.ToString())).ToArray();
            var columnsString = string.Join($"\", \"", columnsArray);
            // The CREATE statement sits only in the first chunk, because the builder is cleared
            // after each flush. With an empty collectionData the loop never runs, so neither the
            // table nor any row is written.
            var command = new StringBuilder($"CREATE TABLE IF NOT EXISTS \"{collectionId}\" (\"{columnsString}\"); ");
            var insertBeginning = $"INSERT INTO \"{collectionId}\" VALUES";
            command.Append(insertBeginning);

            for (var i = 0; i < collectionData.Count; i++)
            {
                dynamic dynamicItem = collectionData[i];
                // Each item must be a string-keyed dictionary at runtime. The dynamic conversion
                // defers that check, so any other type fails here rather than at compile time.
                // Values are written by position and are not matched to header names.
                var itemDictionary = new Dictionary<string, object>(dynamicItem);
                // A null value stays null through EscapeQuotes, and string.Join writes it as an
                // empty string, so it is stored as empty text.
                var itemValuesArray = itemDictionary.Values.Select(x => EscapeQuotes(x?.ToString()));
                var itemValuesString = string.Join($"\", \"", itemValuesArray);
                command.Append($" (\"{itemValuesString}\"), ");

                // && binds tighter than ||, so a chunk is flushed at every nonzero multiple of
                // 1000 and at the last row. For 2500 rows this sends rows 0–1000, 1001–2000 and
                // 2001–2499, so the first chunk holds 1001 rows.
                if (i > 0 && i % 1000 == 0 || i == collectionData.Count - 1)
                {
                    // Drops the trailing ", " left by the last appended row so the INSERT can end
                    // with the statement terminator.
                    command.Remove(command.Length - 2, 2);
                    command.Append("; ");
                    
                    await _collectionsDataStore.RunInTransactionAsync(command.ToString());
                    // Restarts the builder with only the INSERT prefix, so later chunks add rows
                    // to the same table without declaring it again.
                    command.Clear();
                    command.Append(insertBeginning);
                }
            }
        }

        public Task<bool> DropCollectionDataAsync(string collectionId)
        {
            Exception.Throw.IfNullOrEmpty(collectionId, nameof(collectionId));
            return _collectionsDataStore.DropTableAsync(collectionId);
        }

        public Task<bool> CheckTableExistsAsync(string tableName)
        {
            Exception.Throw.IfNullOrEmpty(tableName, nameof(tableName));
            return _collectionsDataStore.CheckTableExistsAsync(tableName);
        }

        public Task<IList<object>> GetCollectionDataAsync(string collectionId)
        {
            Exception.Throw.IfNullOrEmpty(collectionId, nameof(collectionId));
            return _collectionsDataStore.ExecuteDynamicQueryAsync(collectionId.ToString());
        }
        
        public async Task<dynamic> GetCollectionDataRowAsync(string collectionId, string columnName, string searchValue)
        {
            Exception.Throw.IfNullOrEmpty(collectionId, nameof(collectionId));
            Exception.Throw.IfNullOrEmpty(columnName, nameof(columnName));
            Exception.Throw.IfNullOrEmpty(searchValue, nameof(searchValue));
            // The filter is built as "column" = "value" with the quotes inside each side doubled.
            // For example, column Name and value O"Brien give "Name" = "O""Brien".
            var collection = await _collectionsDataStore.ExecuteDynamicQueryAsync(collectionId.ToString(), $"\"{EscapeQuotes(columnName)}\" = \"{EscapeQuotes(searchValue)}\"");

            // Only the first matching row is returned, or null when the query yields none.
            return collection.FirstOrDefault();
        }
        
        public Task<IList<object>> GetCollectionDataRowsAsync(string collectionId, string columnName, string searchValue)
        {
            Exception.Throw.IfNullOrEmpty(collectionId, nameof(collectionId));
            Exception.Throw.IfNullOrEmpty(columnName, nameof(columnName));
            Exception.Throw.IfNullOrEmpty(searchValue, nameof(searchValue));
            return _collectionsDataStore.ExecuteDynamicQueryAsync(collectionId.ToString(), $"\"{EscapeQuotes(columnName)}\" = \"{EscapeQuotes(searchValue)}\"");
        }

        public Task<int> GetCollectionDataCountAsync(string collectionId, string columnName, string searchValue)
        {
            Exception.Throw.IfNullOrEmpty(collectionId, nameof(collectionId));
            Exception.Throw.IfNullOrEmpty(columnName, nameof(columnName));
            Exception.Throw.IfNullOrEmpty(searchValue, nameof(searchValue));
            // Builds the same equality filter as the row queries but asks the store for a count
            // instead of rows.
            return _collectionsDataStore.ExecuteDynamicQueryCountAsync(collectionId.ToString(), $"\"{EscapeQuotes(columnName)}\" = \"{EscapeQuotes(searchValue)}\"");
        }

        private static string EscapeQuotes(string value)
        {
            // Doubles each double quote so the text stays inside the surrounding quotes. Null
            // passes through as null.
            return value?.Replace("\"", "\"\"");
        }
    }
}
