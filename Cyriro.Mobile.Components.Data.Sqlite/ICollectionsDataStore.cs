/*
 * Declares operations over Mono.Data.Sqlite connections: opening a connection, checking for or
 * dropping a table by name, querying or counting rows from a table name plus WHERE fragments,
 * running SQL in a transaction, and setting a storage path.
 */
using System.Collections.Generic;
using Mono.Data.Sqlite;
using System.Threading.Tasks;

namespace Cyriro.Mobile.Components.Data.Sqlite.Connection
{
    public interface ICollectionsDataStore
    {
        Task<SqliteConnection> CreateConnectionAsync();
        Task<bool> CheckTableExistsAsync(string tableName);
        Task<bool> DropTableAsync(string tableName);
        Task<IList<object>> ExecuteDynamicQueryAsync(string tableName, params string[] whereArguments);
        Task<int> ExecuteDynamicQueryCountAsync(string tableName, params string[] whereArguments);
        Task<bool> RunInTransactionAsync(string sql);
        void SetStoragePath(string storagePath);
    }
}
