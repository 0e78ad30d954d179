/*
 * Builds a sync task summary for each outstanding job instance, returned as a dictionary keyed by
 * Guid.
 */
using Cyriro.Mobile.Models.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
    public interface ISyncTaskQueryRepository
    {
        Task<IDictionary<Guid, SyncTaskSummary>> GetSyncTaskSummariesForAllOutstandingJobInstancesAsync();
    }
}
