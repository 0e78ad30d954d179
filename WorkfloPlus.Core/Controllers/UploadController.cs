/*
 * Answers upload questions by asking both the job instance sync service and the resource sync
 * service, then merging their replies. Sizes are added, a job instance counts as synchronized only
 * when both agree, outstanding work in either counts, and id lists are unioned. The two services
 * are awaited one after the other, never in parallel. The upload service alone supplies the
 * per-instance summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Sync;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Combines the job instance uploads and the resource (media) uploads: sizes are summed, a job
    /// instance is synchronized only when both are done, and outstanding work in either counts.
    /// </summary>
    public class UploadController : IUploadController
    {
        private readonly ISyncJobInstanceService _syncJobInstanceService;
        private readonly ISyncResourceService _syncResourceService;
        private readonly IUploadService _uploadService;

        public UploadController(ISyncJobInstanceService syncJobInstanceService, ISyncResourceService syncResourceService, IUploadService uploadService)
        {
            _syncJobInstanceService = syncJobInstanceService;
            _syncResourceService = syncResourceService;
            _uploadService = uploadService;
        }

        public async Task<long> GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(Guid jobInstanceId)
        {
            // 3,000 bytes of job instance data plus 12,000 bytes of media gives 15,000.
            return await _syncJobInstanceService.GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(jobInstanceId)
                + await _syncResourceService.GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(jobInstanceId);
        }

        public async Task<long> GetOutstandingSyncTasksFileSizeAsync()
        {
            return await _syncJobInstanceService.GetOutstandingSyncTasksFileSizeAsync()
                + await _syncResourceService.GetOutstandingSyncTasksFileSizeAsync();
        }

        public async Task<bool> HasJobInstanceSynchronizedAsync(Guid jobInstanceId)
        {
            // && short-circuits, so when the job instance data is not yet synchronized, the
            // resource service is not asked.
            return await _syncJobInstanceService.HasJobInstanceSynchronizedAsync(jobInstanceId)
                && await _syncResourceService.HasJobInstanceSynchronizedAsync(jobInstanceId);
        }

        public async Task<bool> HasOutstandingSyncTasksAsync()
        {
            // || short-circuits, so the resource service is asked only when no job instance work
            // is outstanding.
            return await _syncJobInstanceService.HasOutstandingSyncTasksAsync()
                || await _syncResourceService.HasOutstandingSyncTasksAsync();
        }

        public async Task<IList<Guid>> GetJobInstancesWithOutstandingSyncTasksAsync()
        {
            // A null list from either service counts as empty.
            var jobInstanceIds = await _syncJobInstanceService.GetJobInstancesWithOutstandingSyncTasksAsync() ?? Enumerable.Empty<Guid>();
            var resourceJobInstanceIds = await _syncResourceService.GetJobInstancesWithOutstandingSyncTasksAsync() ?? Enumerable.Empty<Guid>();

            // Union drops duplicates, so an id with both kinds of work appears once. Job instance
            // ids come first, followed by resource ids not already listed.
            return jobInstanceIds.Union(resourceJobInstanceIds).ToList();
        }

        /// <summary>
        /// A job instance with nothing outstanding gets a summary with all counts at zero.
        /// </summary>
        public async Task<SyncTaskSummary> GetSyncTaskSummaryForJobInstanceIdAsync(Guid jobInstanceId)
        {
            // Fetches every outstanding summary and picks one out, rather than asking for a single
            // job instance.
            var summaries = await GetSyncTaskSummariesForAllOutstandingJobInstances();

            if (summaries != null && summaries.TryGetValue(jobInstanceId, out var summary))
            {
                return summary;
            }

            // Also reached when the upload service returns null.
            return new SyncTaskSummary { JobInstanceId = jobInstanceId };
        }

        public Task<IDictionary<Guid, SyncTaskSummary>> GetSyncTaskSummariesForAllOutstandingJobInstances()
        {
            return _uploadService.GetSyncTaskSummariesForAllOutstandingJobInstancesAsync();
        }
    }
}
