/*
 * Abstract base for factories that hand out two connections: an asynchronous sqlite-net connection
 * and a Mono.Data.Sqlite connection for collections. Subclasses supply the default and collections
 * connection strings, and read the DatabaseConfiguration kept by the constructor.
 */
using Cyriro.Mobile.Components.Data.Sqlite.Configuration;
using SQLite;
using SqliteConnection = Mono.Data.Sqlite.SqliteConnection;

namespace Cyriro.Mobile.Components.Data.Sqlite.Connection
{
    public abstract class NativeSqliteAsyncConnectionFactory : INativeSqliteAsyncConnectionFactory
    {
        protected readonly DatabaseConfiguration DatabaseConfiguration;

        public abstract SQLiteAsyncConnection CreateNativeSqliteConnection();

        public abstract SqliteConnection CreateCollectionsSqliteConnection();

        protected abstract string GetDefaultConnectionString();

        protected abstract string GetCollectionsConnectionString();

        protected NativeSqliteAsyncConnectionFactory(DatabaseConfiguration databaseConfiguration)
        {
            DatabaseConfiguration = databaseConfiguration;
        }
    }
}
