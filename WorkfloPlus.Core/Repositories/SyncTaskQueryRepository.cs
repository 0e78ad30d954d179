/*
 * Counts sync tasks per job instance across the JobInstanceSyncTask and ResourceUploadSyncTask
 * tables. One raw SQL query returns a row for each task type, job instance and status, with its
 * count. The C# side then groups those rows by job instance and sums them into one SyncTaskSummary
 * per job, keyed by job instance id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Sync;
using WorkfloPlus.Core.Repositories.TableModels;

namespace WorkfloPlus.Core.Repositories
{
    public class SyncTaskQueryRepository : ISyncTaskQueryRepository
    {
        readonly IDataStoreAsync _dataStoreAsync;

        public SyncTaskQueryRepository(IDataStoreAsync dataStoreAsync)
        {
            _dataStoreAsync = dataStoreAsync;
        }

        /// <summary>
        /// Retrieves the number of outstanding sync tasks for each job instance
        /// </summary>
        /// <returns></returns>
        public async Task<IDictionary<Guid, SyncTaskSummary>> GetSyncTaskSummariesForAllOutstandingJobInstancesAsync()
        {
            // Each SELECT tags its rows with a type literal matching a SyncTaskType member, so the
            // UNION never merges rows from the two tables. A job instance with no rows in either
            // table gets no entry.
            var query = $@"SELECT 'JobInstanceSyncTask' AS 'SyncTaskType', JobInstanceId AS 'JobInstanceId', Status AS 'Status', COUNT(*) AS 'SyncTaskCount' FROM JobInstanceSyncTaskTableModel GROUP BY JobInstanceId, Status UNION SELECT 'ResourceUploadSyncTask' AS 'SyncTaskType', JobInstanceId AS 'JobInstanceId', Status AS 'Status', COUNT(*) AS 'SyncTaskCount' FROM ResourceUploadSyncTaskTableModel GROUP BY JobInstanceId, Status";

            var queryResults = (await _dataStoreAsync.ExecuteQueryAsync<SyncTaskQueryResult>(query)).GroupBy(r => r.JobInstanceId);

            // Example: 3 Ready and 1 Failed job instance tasks plus 2 Ready uploads for one job
            // give NumJobInstanceSyncTasks 4, Active 3, Failed 1, NumResourceUploadSyncTasks 2,
            // Active 2, Failed 0; other statuses count only toward the totals.
            return queryResults.Select(g => new SyncTaskSummary
            {
                JobInstanceId = g.Key,
                NumJobInstanceSyncTasks = g.Where(x => x.SyncTaskType == SyncTaskType.JobInstanceSyncTask).Sum(x => x.SyncTaskCount),
                ActiveJobInstanceSyncTasks = g.Where(x => x.SyncTaskType == SyncTaskType.JobInstanceSyncTask && x.Status == SyncTaskStatus.Ready).Sum(x => x.SyncTaskCount),
                FailedJobInstanceSyncTasks = g.Where(x => x.SyncTaskType == SyncTaskType.JobInstanceSyncTask && x.Status == SyncTaskStatus.Failed).Sum(x => x.SyncTaskCount),
                NumResourceUploadSyncTasks = g.Where(x => x.SyncTaskType == SyncTaskType.ResourceUploadSyncTask).Sum(x => x.SyncTaskCount),
                ActiveResourceUploadSyncTasks = g.Where(x => x.SyncTaskType == SyncTaskType.ResourceUploadSyncTask && x.Status == SyncTaskStatus.Ready).Sum(x => x.SyncTaskCount),
                FailedResourceUploadSyncTasks = g.Where(x => x.SyncTaskType == SyncTaskType.ResourceUploadSyncTask && x.Status == SyncTaskStatus.Failed).Sum(x => x.SyncTaskCount),
            }).ToDictionary(x => x.JobInstanceId);
        }
    }
}
