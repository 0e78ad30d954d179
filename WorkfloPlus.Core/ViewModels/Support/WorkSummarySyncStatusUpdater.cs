using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core.Controllers;

namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// Marks each job instance row with its upload state: IsSyncing while any of its sync tasks is
    /// being worked on, HasPendingSyncTasks while any is outstanding. Rows without a job instance
    /// are left alone.
    /// </summary>
    public class WorkSummarySyncStatusUpdater : IWorkSummarySyncStatusUpdater
    {
        private readonly IUploadController _uploadController;

        public WorkSummarySyncStatusUpdater(IUploadController uploadController)
        {
            _uploadController = uploadController;
        }

        public async Task RefreshSyncStatusAsync(IList<WorkSummaryModel> workSummaries)
        {
            if (workSummaries == null || workSummaries.Count == 0)
                return;

            var summaries = await _uploadController.GetSyncTaskSummariesForAllOutstandingJobInstances();

            foreach (var workSummary in workSummaries)
            {
                if (!workSummary.JobInstanceId.HasValue)
                    continue;

                if (summaries != null && summaries.TryGetValue(workSummary.JobInstanceId.Value, out var summary))
                {
                    workSummary.IsSyncing = summary.ActiveJobInstanceSyncTasks + summary.ActiveResourceUploadSyncTasks > 0;
                    workSummary.HasPendingSyncTasks = summary.NumJobInstanceSyncTasks + summary.NumResourceUploadSyncTasks > 0;
                }
                else
                {
                    workSummary.IsSyncing = false;
                    workSummary.HasPendingSyncTasks = false;
                }
            }
        }
    }
}
