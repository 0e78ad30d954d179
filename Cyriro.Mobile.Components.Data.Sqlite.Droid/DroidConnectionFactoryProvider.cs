/*
 * Supplies Android SQLite connection factories for a main database and a collections database.
 * Both kinds of factory are built from one configuration instance, and SetStoragePath changes that
 * instance in place. By default, DatabasePath is the folder Android uses for the main database
 * file.
 */
using System.IO;
using Cyriro.Mobile.Components.Data.Sqlite.Configuration;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;

namespace Cyriro.Mobile.Components.Data.Sqlite.Droid.Connection
{
    /// <summary>
    /// Database files in the app's database folder until SetStoragePath points them elsewhere.
    /// </summary>
    public class DroidConnectionFactoryProvider : IConnectionFactoryProvider
    {
        public const string DatabaseFileName = "workfloplus.db3";
        public const string CollectionsDatabaseFileName = "collections.db3";

        private readonly DatabaseConfiguration _configuration = new DatabaseConfiguration
        {
            AppName = "WorkfloPlus",
            DatabaseFileName = DatabaseFileName,
            CollectionsDatabaseFileName = CollectionsDatabaseFileName,
            StoreTimeAsTicks = true,
            DatabasePath = Path.GetDirectoryName(Android.App.Application.Context.GetDatabasePath(DatabaseFileName).AbsolutePath)
        };

        public INativeSqliteAsyncConnectionFactory GetAsyncFactory() => new DroidNativeSqliteAsyncConnectionFactory(_configuration);

        public INativeSqliteConnectionFactory GetFactory() => new DroidNativeSqliteConnectionFactory(_configuration);

        /// <summary>
        /// Only DatabasePath changes; the file names stay as set above.
        /// </summary>
        public void SetStoragePath(string storagePath) => _configuration.DatabasePath = storagePath;
    }
}
