/*
 * Supplies the platform's data layer with SQLite connections whose database files sit in a chosen
 * folder. One configuration object holds the two fixed file names and ticks-based time storage,
 * and every factory the provider creates is built from it. Each factory joins the configuration's
 * DatabasePath with a file name. The main sqlite-net connection gets that bare path. The
 * Mono.Data.Sqlite collections connection gets the same kind of path behind "Data Source=".
 */
using System.IO;
using Cyriro.Mobile.Components.Data.Sqlite.Configuration;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using SQLite;
using SqliteConnection = Mono.Data.Sqlite.SqliteConnection;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>Plays the platform's connection factory provider: database files in a folder of the test.</summary>
    public class TestConnectionFactoryProvider : IConnectionFactoryProvider
    {
        /// <summary>
        /// StoreTimeAsTicks is passed to each sqlite-net connection, so DateTime values are stored
        /// as ticks rather than as text.
        /// </summary>
        private readonly DatabaseConfiguration _configuration = new DatabaseConfiguration
        {
            DatabaseFileName = "workfloplus.db3",
            CollectionsDatabaseFileName = "collections.db3",
            StoreTimeAsTicks = true
        };

        public TestConnectionFactoryProvider(string folder)
        {
            _configuration.DatabasePath = folder;
        }

        public INativeSqliteAsyncConnectionFactory GetAsyncFactory() => new AsyncFactory(_configuration);

        public INativeSqliteConnectionFactory GetFactory() => new Factory(_configuration);

        /// <summary>
        /// Changes the folder in this provider's configuration, so factories built afterwards are
        /// given the new path.
        /// </summary>
        public void SetStoragePath(string storagePath) => _configuration.DatabasePath = storagePath;

        /// <summary>
        /// Example: folder /tmp/wfp-tests-abc and workfloplus.db3 give
        /// /tmp/wfp-tests-abc/workfloplus.db3 with a Unix separator.
        /// </summary>
        private static string PathOf(DatabaseConfiguration c, string file) => Path.Combine(c.DatabasePath, file);

        private class Factory : NativeSqliteConnectionFactory
        {
            public Factory(DatabaseConfiguration c) : base(c) { }
            /// <summary>
            /// sqlite-net takes a database file path, so the default connection string is only the
            /// joined path.
            /// </summary>
            public override SQLiteConnection CreateNativeSqliteConnection() => new SQLiteConnection(GetDefaultConnectionString(), DatabaseConfiguration.StoreTimeAsTicks);
            public override SqliteConnection CreateCollectionsSqliteConnection() => new SqliteConnection(GetCollectionsConnectionString());
            protected override string GetDefaultConnectionString() => PathOf(DatabaseConfiguration, DatabaseConfiguration.DatabaseFileName);
            /// <summary>
            /// Mono.Data.Sqlite expects a key=value connection string, hence the Data Source=
            /// prefix on the same kind of path.
            /// </summary>
            protected override string GetCollectionsConnectionString() => "Data Source=" + PathOf(DatabaseConfiguration, DatabaseConfiguration.CollectionsDatabaseFileName);
        }

        /// <summary>
        /// Same files as Factory, but the main connection is sqlite-net's async connection.
        /// </summary>
        private class AsyncFactory : NativeSqliteAsyncConnectionFactory
        {
            public AsyncFactory(DatabaseConfiguration c) : base(c) { }
            public override SQLiteAsyncConnection CreateNativeSqliteConnection() => new SQLiteAsyncConnection(GetDefaultConnectionString(), DatabaseConfiguration.StoreTimeAsTicks);
            public override SqliteConnection CreateCollectionsSqliteConnection() => new SqliteConnection(GetCollectionsConnectionString());
            protected override string GetDefaultConnectionString() => PathOf(DatabaseConfiguration, DatabaseConfiguration.DatabaseFileName);
            protected override string GetCollectionsConnectionString() => "Data Source=" + PathOf(DatabaseConfiguration, DatabaseConfiguration.CollectionsDatabaseFileName);
        }
    }
}
