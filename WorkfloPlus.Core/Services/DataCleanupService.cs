using System;
using System.IO;
using System.Linq;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Components.StorageProvider;
using WorkfloPlus.Core.Repositories.TableModels;
using WorkfloPlus.Core.Services.Support;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Deletes what a previous session left: its job instances with their steps, resources and
    /// sync tasks from the database, and the job files in external storage: captured resources,
    /// downloaded reports, unpacked workflows ("{jobId}/{versionId}" folders) and downloaded
    /// workflow zips (files named after a version id). Other records, logs and config files stay.
    /// </summary>
    public class DataCleanupService : IDataCleanupService
    {
        /// <summary>
        /// The folder ReportService keeps downloaded reports in.
        /// </summary>
        private const string ReportsFolderName = "Reports";

        private readonly IStorageProvider<Stream> _storageProvider;
        private readonly IResourceLocator _resourceLocator;
        private readonly IJobService _jobService;
        private readonly IDataStore _dataStore;
        private readonly ILogger _logger;

        public DataCleanupService(IStorageProvider<Stream> storageProvider, IResourceLocator resourceLocator,
            IJobService jobService, IDataStore dataStore, ILogger logger)
        {
            _storageProvider = storageProvider;
            _resourceLocator = resourceLocator;
            _jobService = jobService;
            _dataStore = dataStore;
            _logger = logger;
        }

        /// <summary>
        /// Each part is cleared on its own, and a failure is logged, so a login never fails here.
        /// </summary>
        public void ClearStorage()
        {
            Run("job instances", ClearJobInstances);
            Run("resources", () => _storageProvider.DeleteFolder(_resourceLocator.GetResourcesFolderPath()));
            Run("reports", () => DeleteFolderIfExists(_storageProvider.GetPath(true, ReportsFolderName)));
            Run("workflows", ClearWorkflows);
        }

        /// <summary>
        /// A sign-out closes the connections, so one is opened where the repositories keep the
        /// database (the external storage root); on a new device there are no tables yet.
        /// </summary>
        private void ClearJobInstances()
        {
            _dataStore.SetStoragePath(_storageProvider.GetPath(true, null));
            _dataStore.CreateConnection();
            Clear<JobInstanceTableModel>();
            Clear<JobInstanceStepTableModel>();
            Clear<ChildStepTableModel>();
            Clear<ResourceTableModel>();
            Clear<JobInstanceSyncTaskTableModel>();
            Clear<ResourceUploadSyncTaskTableModel>();
            Clear<PostDataSyncTaskTableModel>();
        }

        private void Clear<T>() where T : class, new()
        {
            if (_dataStore.CheckTableExists(typeof(T).Name))
            {
                _dataStore.Delete(_dataStore.Read<T>());
            }
        }

        private void ClearWorkflows()
        {
            var workflowsRoot = _jobService.GetWorkflowFilePath(string.Empty);
            if (!_storageProvider.CheckFolderExists(workflowsRoot))
            {
                return;
            }

            // Both lists are read in full first, as entries are deleted while looping.
            foreach (var jobFolder in Directory.GetDirectories(workflowsRoot))
            {
                if (IsNamedAfterId(jobFolder))
                {
                    Run(jobFolder, () => DeleteFolderIfExists(jobFolder));
                }
            }

            foreach (var file in _storageProvider.FindFiles(workflowsRoot, "*").ToList())
            {
                if (IsNamedAfterId(file))
                {
                    Run(file, () => _storageProvider.DeleteFile(file));
                }
            }
        }

        private static bool IsNamedAfterId(string path) => Guid.TryParse(Path.GetFileName(path), out _);

        /// <summary>
        /// The storage provider only empties a folder, so the empty folder is removed afterwards.
        /// </summary>
        private void DeleteFolderIfExists(string folderPath)
        {
            if (_storageProvider.CheckFolderExists(folderPath))
            {
                _storageProvider.DeleteFolder(folderPath);
                Directory.Delete(folderPath);
            }
        }

        private void Run(string part, Action action)
        {
            try
            {
                _logger.Info($"Clearing {part}");
                action();
            }
            catch (Exception e)
            {
                _logger.Error($"Unable to clear {part}", e);
            }
        }
    }
}
