/*
 * Declares a factory that yields a synchronous sqlite-net connection and a separate
 * Mono.Data.Sqlite connection.
 */
using Mono.Data.Sqlite;
using SQLite;

namespace Cyriro.Mobile.Components.Data.Sqlite.Connection
{
    public interface INativeSqliteConnectionFactory
    {
        SQLiteConnection CreateNativeSqliteConnection();
        SqliteConnection CreateCollectionsSqliteConnection();
    }
}
