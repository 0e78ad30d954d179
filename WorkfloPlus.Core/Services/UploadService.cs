using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Sync;
using WorkfloPlus.Core.Repositories;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Reads the outstanding sync work per job instance from the sync task query repository.
    /// </summary>
    public class UploadService : IUploadService
    {
        private readonly ISyncTaskQueryRepository _syncTaskQueryRepository;

        public UploadService(ISyncTaskQueryRepository syncTaskQueryRepository)
        {
            _syncTaskQueryRepository = syncTaskQueryRepository;
        }

        public Task<IDictionary<Guid, SyncTaskSummary>> GetSyncTaskSummariesForAllOutstandingJobInstancesAsync()
        {
            return _syncTaskQueryRepository.GetSyncTaskSummariesForAllOutstandingJobInstancesAsync();
        }
    }
}
