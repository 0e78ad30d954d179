using System.IO;
using Cyriro.Mobile.Components.Data.Sqlite.Configuration;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using SQLite;
using SqliteConnection = Mono.Data.Sqlite.SqliteConnection;

namespace Cyriro.Mobile.Components.Data.Sqlite.Droid.Connection
{
    /// <summary>
    /// sqlite-net connections to the records database and Mono.Data.Sqlite connections to the
    /// collections database, both in the configured folder (created when missing). Full mutex,
    /// as one connection is shared by every thread.
    /// </summary>
    public class DroidNativeSqliteConnectionFactory : NativeSqliteConnectionFactory
    {
        internal const SQLiteOpenFlags OpenFlags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;

        public DroidNativeSqliteConnectionFactory(DatabaseConfiguration databaseConfiguration) : base(databaseConfiguration) { }

        public override SQLiteConnection CreateNativeSqliteConnection() =>
            new SQLiteConnection(GetDefaultConnectionString(), OpenFlags, DatabaseConfiguration.StoreTimeAsTicks);

        public override SqliteConnection CreateCollectionsSqliteConnection() => new SqliteConnection(GetCollectionsConnectionString());

        protected override string GetDefaultConnectionString() => PathOf(DatabaseConfiguration, DatabaseConfiguration.DatabaseFileName);

        protected override string GetCollectionsConnectionString() => CollectionsConnectionString(DatabaseConfiguration);

        internal static string PathOf(DatabaseConfiguration configuration, string fileName)
        {
            Directory.CreateDirectory(configuration.DatabasePath);
            return Path.Combine(configuration.DatabasePath, fileName);
        }

        internal static string CollectionsConnectionString(DatabaseConfiguration configuration) =>
            $"Data Source={PathOf(configuration, configuration.CollectionsDatabaseFileName)};Version=3";
    }

    /// <summary>
    /// Without full mutex: with it sqlite-net skips the lock of the pooled connection that every
    /// async call shares, so one thread's write (in a savepoint of its own) and another's
    /// transaction would meet on that connection.
    /// </summary>
    public class DroidNativeSqliteAsyncConnectionFactory : NativeSqliteAsyncConnectionFactory
    {
        public DroidNativeSqliteAsyncConnectionFactory(DatabaseConfiguration databaseConfiguration) : base(databaseConfiguration) { }

        public override SQLiteAsyncConnection CreateNativeSqliteConnection() =>
            new SQLiteAsyncConnection(GetDefaultConnectionString(), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, DatabaseConfiguration.StoreTimeAsTicks);

        public override SqliteConnection CreateCollectionsSqliteConnection() => new SqliteConnection(GetCollectionsConnectionString());

        protected override string GetDefaultConnectionString() =>
            DroidNativeSqliteConnectionFactory.PathOf(DatabaseConfiguration, DatabaseConfiguration.DatabaseFileName);

        protected override string GetCollectionsConnectionString() => DroidNativeSqliteConnectionFactory.CollectionsConnectionString(DatabaseConfiguration);
    }
}
