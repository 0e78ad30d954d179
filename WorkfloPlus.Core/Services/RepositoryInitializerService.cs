/*
 * Prepares the app's database stores in the directory given by the storage provider, creates every
 * table, and closes the connections again. InitializeRepositoriesAsync has to follow a fixed
 * order: it sets the storage path on each store, then opens the async and sync connections, and
 * only then creates the tables through the async store. CheckRepositoriesInitialized works only
 * through the synchronous store and checks for tables by model class name. In both methods a
 * DataStoreException is logged and rethrown, so callers still see the failure.
 * CloseConnectionsAsync closes the two connections that initialization opened.
 */
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using Cyriro.Mobile.Components.StorageProvider;
using WorkfloPlus.Core.Repositories.TableModels;

namespace WorkfloPlus.Core.Services
{
    public class RepositoryInitializerService : IRepositoryInitializerService
    {
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IDataStore _dataStore;
        private readonly ICollectionsDataStore _collectionsDataStore;
        private readonly ILogger _logger;
        private readonly IStorageProvider<string> _storageProvider;

        public RepositoryInitializerService(IDataStoreAsync dataStoreAsync, IDataStore dataStore, ICollectionsDataStore collectionsDataStore, ILogger logger, IStorageProvider<string> storageProvider)
        {
            _dataStoreAsync = dataStoreAsync;
            _dataStore = dataStore;
            _collectionsDataStore = collectionsDataStore;
            _logger = logger;
            _storageProvider = storageProvider;
        }

        public async Task<bool> InitializeRepositoriesAsync()
        {
            try
            {
                // Passing null asks the provider for its base directory. All three stores share
                // this directory, so they open their databases in the same place.
                var databaseDirectory = _storageProvider.GetPath(true, null);

                // Establish our storage location
                _dataStoreAsync.SetStoragePath(databaseDirectory);
                _dataStore.SetStoragePath(databaseDirectory);
                // The collections store gets the path here, but none of these methods opens or
                // closes a connection on it.
                _collectionsDataStore.SetStoragePath(databaseDirectory);

                // Set up the connection
                _logger.Debug("Creating database connections");
                // The connections are opened only after the paths are set, so they point at the
                // directory chosen above.
                await _dataStoreAsync.CreateConnectionAsync();
                _dataStore.CreateConnection();
                
                // Initialize repositories
                _logger.Debug("Initializing repositories");

                // All table creations run at the same time. All(x => x) returns true only when
                // every task returns true; for example, 14 true results and one false give false.
                // If a task throws, WhenAll rethrows its exception, and a DataStoreException then
                // reaches the catch below.
                return (await Task.WhenAll(
                    _dataStoreAsync.CreateTableAsync<JobInstanceTableModel>(),
                    _dataStoreAsync.CreateTableAsync<JobInstanceStepTableModel>(),
                    _dataStoreAsync.CreateTableAsync<JobTableModel>(),
                    _dataStoreAsync.CreateTableAsync<JobVersionTableModel>(),
                    _dataStoreAsync.CreateTableAsync<JobInstanceSyncTaskTableModel>(),
                    _dataStoreAsync.CreateTableAsync<WorkflowFileSyncTaskTableModel>(),
                    _dataStoreAsync.CreateTableAsync<ResourceTableModel>(),
                    _dataStoreAsync.CreateTableAsync<ResourceUploadSyncTaskTableModel>(),
                    _dataStoreAsync.CreateTableAsync<ChildStepTableModel>(),
                    _dataStoreAsync.CreateTableAsync<DownloadTaskTableModel>(),
                    _dataStoreAsync.CreateTableAsync<CollectionTableModel>(),
                    _dataStoreAsync.CreateTableAsync<JobSuggestionTableModel>(),
                    _dataStoreAsync.CreateTableAsync<ScheduledJobTableModel>(),
                    _dataStoreAsync.CreateTableAsync<ScheduledTaskTableModel>(),
                    _dataStoreAsync.CreateTableAsync<PostDataSyncTaskTableModel>()
                ).ConfigureAwait(false)).All(x => x);
            }
            catch (DataStoreException e)
            {
                _logger.Error("Failed to create repositories", e);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// The synchronous store is given the path again, so this check can run without
        /// InitializeRepositoriesAsync having run first.
        /// </summary>
        public bool CheckRepositoriesInitialized()
        {
            try
            {
                var databaseDirectory = _storageProvider.GetPath(true, null);

                // Establish our storage location
                _dataStore.SetStoragePath(databaseDirectory);
                
                // Initialize repositories
                _logger.Debug("Checking database connections");

                // The && chain stops at the first table that is missing. For example, if
                // JobTableModel does not exist, the tables after it are never queried and the
                // result is false. The names come from nameof, so they are the model class names.
                return _dataStore.CheckTableExists(nameof(JobInstanceTableModel)) &&
                _dataStore.CheckTableExists(nameof(JobInstanceStepTableModel)) &&
                _dataStore.CheckTableExists(nameof(JobTableModel)) &&
                _dataStore.CheckTableExists(nameof(JobVersionTableModel)) &&
                _dataStore.CheckTableExists(nameof(JobInstanceSyncTaskTableModel)) &&
                _dataStore.CheckTableExists(nameof(WorkflowFileSyncTaskTableModel)) &&
                _dataStore.CheckTableExists(nameof(ResourceTableModel)) &&
                _dataStore.CheckTableExists(nameof(ResourceUploadSyncTaskTableModel)) &&
                _dataStore.CheckTableExists(nameof(ChildStepTableModel)) &&
                _dataStore.CheckTableExists(nameof(CollectionTableModel)) &&
                _dataStore.CheckTableExists(nameof(JobSuggestionTableModel)) &&
                _dataStore.CheckTableExists(nameof(ScheduledJobTableModel)) &&
                _dataStore.CheckTableExists(nameof(ScheduledTaskTableModel)) &&
                _dataStore.CheckTableExists(nameof(PostDataSyncTaskTableModel));
                
            }
            catch (DataStoreException e)
            {
                _logger.Error("Failed to create repositories", e);
                throw;
            }
        }

        /// <summary>
        /// The async connection is closed first, then the sync one.
        /// </summary>
        public async Task CloseConnectionsAsync()
        {
            // Close databases
            _logger.Debug("Closing database connections");
            await _dataStoreAsync.CloseConnectionAsync();
            _dataStore.CloseConnection();
        }
    }
}
