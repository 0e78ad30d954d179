/*
 * Declares a factory that yields an asynchronous sqlite-net connection and a separate
 * Mono.Data.Sqlite connection.
 */
using Mono.Data.Sqlite;
using SQLite;

namespace Cyriro.Mobile.Components.Data.Sqlite.Connection
{
    public interface INativeSqliteAsyncConnectionFactory
    {
        SQLiteAsyncConnection CreateNativeSqliteConnection();
        SqliteConnection CreateCollectionsSqliteConnection();
    }
}
