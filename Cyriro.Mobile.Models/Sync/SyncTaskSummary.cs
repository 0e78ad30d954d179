/*
 * Counts the sync tasks of one job instance, for both job-instance and resource-upload sync tasks:
 * the total, how many are active and how many failed. The class only stores these counts and
 * computes none of them.
 */
using System;

namespace Cyriro.Mobile.Models.Sync
{
    public class SyncTaskSummary
    {
        public Guid JobInstanceId { get; set; }

        public int NumJobInstanceSyncTasks { get; set; }

        public int ActiveJobInstanceSyncTasks { get; set; }

        public int FailedJobInstanceSyncTasks { get; set; }

        public int NumResourceUploadSyncTasks { get; set; }

        public int ActiveResourceUploadSyncTasks { get; set; }

        public int FailedResourceUploadSyncTasks { get; set; }
    }
}
