/*
 * Synchronous counterpart of the async factory base. Subclasses build a blocking sqlite-net
 * SQLiteConnection and a Mono.Data.Sqlite collections connection from the default and collections
 * connection strings, using the DatabaseConfiguration stored by the constructor.
 */
using Cyriro.Mobile.Components.Data.Sqlite.Configuration;
using SQLite;
using SqliteConnection = Mono.Data.Sqlite.SqliteConnection;

namespace Cyriro.Mobile.Components.Data.Sqlite.Connection
{
    public abstract class NativeSqliteConnectionFactory : INativeSqliteConnectionFactory
    {
        protected readonly DatabaseConfiguration DatabaseConfiguration;

        public abstract SQLiteConnection CreateNativeSqliteConnection();

        public abstract SqliteConnection CreateCollectionsSqliteConnection();

        protected abstract string GetDefaultConnectionString();

        protected abstract string GetCollectionsConnectionString();

        protected NativeSqliteConnectionFactory(DatabaseConfiguration databaseConfiguration)
        {
            DatabaseConfiguration = databaseConfiguration;
        }
    }
}
