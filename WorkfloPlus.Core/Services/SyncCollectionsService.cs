/*
 * Keeps local collections in line with the server list and imports each downloaded CSV into SQL
 * tables. SyncAsync fetches the list and keeps only entries with a CSV download URL. It deletes
 * local collections that are no longer listed, along with their data and CSV files, then stores
 * the server models. It returns only the collections whose data is newer or whose table is
 * missing. The constructor subscribes to download progress messages; when a download completes,
 * the CSV is imported in the background and then deleted. A CSV left on disk therefore marks an
 * import that did not finish, which CheckForIncompleteCSVImportsAsync retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Components.StorageProvider;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Collections;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;
using CollectionModel = WorkfloPlus.Core.WebApi.Collections.DataContracts.CollectionModel;

namespace WorkfloPlus.Core.Services
{
    public class SyncCollectionsService : ISyncCollectionsService
    {
        private readonly ICollectionsRepository _collectionsRepository;
        private readonly ICollectionsApi _collectionsApi;
        private readonly ILogger _logger;
        private readonly IStorageProvider<System.IO.Stream> _streamStorageProvider;
        private readonly IEventMessenger _eventMessenger;
        private readonly ICollectionFileRepository _collectionFileRepository;
        private readonly ICollectionDataRepository _collectionDataRepository;

        public SyncCollectionsService(ICollectionsRepository collectionsRepository,
            ICollectionsApi collectionsApi,
            ILogger logger,
            IStorageProvider<System.IO.Stream> streamStorageProvider,
            IEventMessenger eventMessenger,
            ICollectionFileRepository collectionFileRepository,
            ICollectionDataRepository collectionDataRepository)
        {
            _collectionsRepository = collectionsRepository;
            _collectionsApi = collectionsApi;
            _logger = logger;
            _streamStorageProvider = streamStorageProvider;
            _eventMessenger = eventMessenger;
            _collectionFileRepository = collectionFileRepository;
            _collectionDataRepository = collectionDataRepository;

            // Subscribing here ties import handling to this instance's lifetime; each instance
            // constructed adds another subscription.
            _eventMessenger.Subscribe<CollectionDownloadProgressMessage>(OnCollectionDownloadProgressMessageReceived);
        }

        /// <summary>
        /// The Collections of a successful result are replaced with only the collections that need
        /// downloading. Every exception, including cancellation and a null result, is logged and
        /// turned into an UnknownError result instead of being thrown.
        /// </summary>
        public async Task<GetApiResult<CollectionResponseModel>> SyncAsync(CancellationToken cancellationToken)
        {
            GetApiResult<CollectionResponseModel> apiResult;
            try
            {
                _logger.Info("Beginning collections sync");

                apiResult = await _collectionsApi.GetCollectionsFromServerAsync(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (apiResult.WasSuccessful)
                {
                    if (apiResult.Result == null)
                    {
                        throw new WorkfloPlusException("Server returned a success status code but result was null");
                    }

                    _logger.Info("Updating collections");

                    // Collections without a CSV download URL are dropped here, so later steps
                    // treat them as no longer on the server.
                    var updatedCollectionModelsOnServer = apiResult.Result.Collections.Where(x => !string.IsNullOrWhiteSpace(x.CsvDownloadUrl)).ToList();
                    apiResult.Result.Collections = await UpdateCollectionModels(updatedCollectionModelsOnServer);

                    _logger.Info("Finished updating collections");
                }
                else
                {
                    _logger.Warn($"Failed to sync collections: {apiResult.Status}");
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error syncing collections", e);
                apiResult = new GetApiResult<CollectionResponseModel>
                {
                    Status = ApiResultStatus.UnknownError,
                    Exception = e
                };
            }

            return apiResult;
        }

        /// <summary>
        /// The file name is the collection id as a string, the same name used for the collection's
        /// data table.
        /// </summary>
        public bool CollectionCsvFileExists(string fileName)
        {
            Throw.IfNullOrEmpty(fileName, nameof(fileName));
            var path = _streamStorageProvider.GetPath(true, fileName);
            return _streamStorageProvider.CheckFileExists(path);
        }

        /// <summary>
        /// Called with every stored collection; ImportCsvToSql skips those with no CSV on disk, so
        /// only unfinished imports are run again.
        /// </summary>
        public async Task CheckForIncompleteCSVImportsAsync()
        {
            var collectionModels = await _collectionsRepository.GetAllCollectionModelsAsync();
            foreach (var collectionModel in collectionModels)
            {
                await ImportCsvToSql(collectionModel);
            }
        }

        private async Task<List<CollectionModel>> UpdateCollectionModels(List<CollectionModel> collectionModels)
        {
            // Existing models are fetched before the server models are stored, so
            // GetCollectionsToUpdate compares against the DataLastChanged values from before this
            // sync.
            var currentCollectionModels = await RemoveRedundantCollections(collectionModels);

            _logger.Info("Updating collection models");
            foreach (var model in collectionModels)
            {
                await _collectionsRepository.StoreAsync(model);
            }

            return await GetCollectionsToUpdate(currentCollectionModels, collectionModels);
        }

        /// <summary>
        /// For every stored collection whose id is not in the server list, the repository record,
        /// SQL data and CSV file are removed. The remaining stored models are returned.
        /// </summary>
        private async Task<IList<CollectionModel>> RemoveRedundantCollections(IList<CollectionModel> collectionModels)
        {
            var existingCollectionModels = await _collectionsRepository.GetAllCollectionModelsAsync();

            var collectionModelsToDelete = existingCollectionModels
                .Where(x => !collectionModels.Select(y => y.CollectionId).Contains(x.CollectionId))
                .ToList();

            _logger.Info("Removing redundant collection data");
            foreach (var collectionModel in collectionModelsToDelete)
            {
                await _collectionsRepository.DeleteAsync(collectionModel);
                await _collectionDataRepository.DropCollectionDataAsync(collectionModel.CollectionId.ToString());
                DeleteCsvFileIfExists(collectionModel.CollectionId.ToString());
            }

            return existingCollectionModels.Except(collectionModelsToDelete).ToList();
        }

        /// <summary>
        /// Example: stored A changed at t1 and server A at t2 &gt; t1 is included; server B with no
        /// table is included; server C not newer and with an existing table is excluded. A server
        /// model that is not newer is still included if its table is missing.
        /// </summary>
        private async Task<List<CollectionModel>> GetCollectionsToUpdate(IList<CollectionModel> existingCollectionModels, IList<CollectionModel> collectionModels)
        {
            var updatedModelsToDownload = collectionModels
                .Where(i => existingCollectionModels.Any(x => x.CollectionId == i.CollectionId && i.DataLastChanged > x.DataLastChanged))
                .ToList();

            var newCollectionModelsToDownload = collectionModels.Except(updatedModelsToDownload);
            foreach (var collectionModel in newCollectionModelsToDownload)
            {
                if (!await _collectionDataRepository.CheckTableExistsAsync(collectionModel.CollectionId.ToString()))
                {
                    updatedModelsToDownload.Add(collectionModel);
                }
            }

            return updatedModelsToDownload;
        }

        /// <summary>
        /// Only Completed starts work; the other statuses are logged only.
        /// </summary>
        private async void OnCollectionDownloadProgressMessageReceived(CollectionDownloadProgressMessage message)
        {
            switch (message.DownloadStatus)
            {
                case FileDownloadStatus.Downloading:
                    _logger.Debug($"CollectionID: {message.CollectionId} Progress: {message.PercentComplete}%");
                    break;
                case FileDownloadStatus.Cancelled:
                    _logger.Info("CollectionID: " + message.CollectionId + " download was cancelled");
                    break;
                case FileDownloadStatus.Error:
                    _logger.Info("CollectionID: " + message.CollectionId + " Failed to download");
                    break;
                case FileDownloadStatus.Completed:
                    _logger.Info($"CollectionID: {message.CollectionId} Progress: {message.PercentComplete}%");

#pragma warning disable 4014
                    // The import runs on the thread pool and is not awaited, so the messenger
                    // callback returns at once; ImportCsvToSql catches its own errors.
                    Task.Run(async () =>
                    {
                        var collectionModel = await _collectionsRepository.GetCollectionModelAsync(message.CollectionId);
                        return ImportCsvToSql(collectionModel);
                    });
#pragma warning restore 4014
                    break;
            }
        }

        private void DeleteCsvFileIfExists(string filename)
        {
            if (CollectionCsvFileExists(filename))
            {
                var path = _streamStorageProvider.GetPath(true, filename);
                _logger.Info("Deleting collection csv: " + path);
                _streamStorageProvider.DeleteFile(path);
            }
        }

        /// <summary>
        /// Old data is dropped before the new data is created so a re-import replaces rows instead
        /// of adding to them. The CSV is deleted only after a successful import.
        /// </summary>
        private async Task ImportCsvToSql(CollectionModel collectionModel)
        {
            var filename = collectionModel.CollectionId.ToString();
            try
            {
                if (CollectionCsvFileExists(filename))
                {
                    await _collectionDataRepository.DropCollectionDataAsync(filename);

                    var path = _streamStorageProvider.GetPath(true, filename);
                    var data = _collectionFileRepository.GetCollectionData(path);
                    await _collectionDataRepository.CreateCollectionDataAsync(collectionModel, data);
                    _logger.Info("Collection Import Complete: " + collectionModel.CollectionId);

                    DeleteCsvFileIfExists(filename);
                }
            }
            catch (Exception e)
            {
                // On failure the collection record, table and CSV are all removed, so the next
                // sync finds no table and downloads the collection again.
                _logger.Error("Error importing collection csv into sql: " + collectionModel.CollectionId +". Clearing down all related data.", e);
                await _collectionsRepository.DeleteAsync(collectionModel);
                await _collectionDataRepository.DropCollectionDataAsync(filename);
                DeleteCsvFileIfExists(filename);
            }
        }
    }
}
