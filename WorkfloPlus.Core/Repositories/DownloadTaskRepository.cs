/*
 * Stores and looks up download task records, mapping between DownloadTaskModel and
 * DownloadTaskTableModel with AutoMapper. Rows are found by PlatformDownloadId, by job and version
 * ids together, or by collection id. Synchronous methods use IDataStore and asynchronous ones
 * IDataStoreAsync, both over the same table type. When the store reports false for an insert or a
 * delete, that result becomes a DataStoreException, so callers see the failure as an exception
 * rather than a return value.
 */
using Cyriro.Mobile.Application.Support.Error;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Download;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using WorkfloPlus.Core.Repositories.TableModels;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

namespace WorkfloPlus.Core.Repositories
{
    public class DownloadTaskRepository : IDownloadTaskRepository
    {
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IDataStore _dataStore;
        private readonly IMapper _mapper;

        public DownloadTaskRepository(IDataStoreAsync dataStoreAsync, IDataStore dataStore, IMapper mapper)
        {
            _dataStoreAsync = dataStoreAsync;
            _dataStore = dataStore;
            _mapper = mapper;
        }

        public async Task InsertAsync(DownloadTaskModel downloadTaskModel)
        {
            // Null is rejected before mapping, and the method completes normally only when
            // InsertAsync reports success.
            Exception.Throw.IfNull(downloadTaskModel, nameof(downloadTaskModel));
            var downloadTask = _mapper.Map<DownloadTaskTableModel>(downloadTaskModel);
            if (!await _dataStoreAsync.InsertAsync(downloadTask))
            {
                throw new DataStoreException("Unknown error saving download task to the database");
            }
        }

        public void Delete(long downloadId)
        {
            // If no row has this PlatformDownloadId, nothing happens; only a row that is found but
            // not removed raises DataStoreException.
            var downloadTask =
                _dataStore.Find<DownloadTaskTableModel>(x => x.PlatformDownloadId == downloadId);
            if (downloadTask != null)
                if (!_dataStore.Delete(downloadTask))
                {
                    throw new DataStoreException("Unknown error removing download task from the database");
                }
        }

        public async Task DeleteAsync(long downloadId)
        {
            var downloadTask =
                await _dataStoreAsync.FindAsync<DownloadTaskTableModel>(x => x.PlatformDownloadId == downloadId);
            // The && short-circuits, so DeleteAsync runs only when FindAsync returned a row.
            if (downloadTask != null && !await _dataStoreAsync.DeleteAsync(downloadTask))
            {
                throw new DataStoreException("Unknown error removing download task from the database");
            }
        }

        public async Task<IList<DownloadTaskModel>> GetAllDownloadsAsync()
        {
            var downloadTaskTableModels = await _dataStoreAsync.ReadAsync<DownloadTaskTableModel>();
            return _mapper.Map<IList<DownloadTaskModel>>(downloadTaskTableModels);
        }

        public DownloadTaskModel GetDownloadByDownloadId(long downloadId)
        {
            // There is no null check here, unlike in Delete: whatever Find returns for an unknown
            // id goes straight to the mapper.
            var downloadTask =
                _dataStore.Find<DownloadTaskTableModel>(x => x.PlatformDownloadId == downloadId);
            return _mapper.Map<DownloadTaskModel>(downloadTask);
        }

        public async Task<DownloadTaskModel> GetDownloadByDownloadIdAsync(long downloadId)
        {
            var downloadTask =
                await _dataStoreAsync.FindAsync<DownloadTaskTableModel>(x => x.PlatformDownloadId == downloadId);
            return _mapper.Map<DownloadTaskModel>(downloadTask);
        }

        public async Task<IList<DownloadTaskModel>> GetDownloadTaskByVersionIdAsync(Guid jobId, Guid versionId)
        {
            // Both ids are validated before querying, and a row matches only when its JobId and
            // VersionId both equal the arguments.
            Exception.Throw.IfNullOrEmptyGuid(jobId, nameof(jobId));
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));
            var downloadTaskTableModels = await _dataStoreAsync.ReadAsync<DownloadTaskTableModel>(
                x => x.JobId == jobId && x.VersionId == versionId
            );
            return _mapper.Map<IList<DownloadTaskTableModel>, IList<DownloadTaskModel>>(downloadTaskTableModels);
        }

        public async Task<IList<DownloadTaskModel>> GetDownloadTaskByCollectionIdAsync(string collectionId)
        {
            Exception.Throw.IfNullOrEmpty(collectionId, nameof(collectionId));
            var downloadTaskTableModels = await _dataStoreAsync.ReadAsync<DownloadTaskTableModel>(
                x => x.CollectionId == collectionId
            );
            return _mapper.Map<IList<DownloadTaskTableModel>, IList<DownloadTaskModel>>(downloadTaskTableModels);
        }

        /// <summary>
        /// Re-keys a task, for example with originalId 17 and newId 42, so later lookups by 42 find
        /// the row. A row for originalId must already exist, because the result of Find is
        /// dereferenced without a null check.
        /// </summary>
        public void UpdatePlatformDownloadId(long originalId, long newId)
        {
            var downloadTask = _dataStore.Find<DownloadTaskTableModel>(x => x.PlatformDownloadId == originalId);
            downloadTask.PlatformDownloadId = newId;
            _dataStore.Update(downloadTask);
        }
    }
}
