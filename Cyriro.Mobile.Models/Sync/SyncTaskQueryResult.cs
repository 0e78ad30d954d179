using System;

namespace Cyriro.Mobile.Models.Sync
{
    /// <summary>
    /// One row of the sync task count query; property names are the query's column names.
    /// </summary>
    public class SyncTaskQueryResult
    {
        public SyncTaskType SyncTaskType { get; set; }

        public Guid JobInstanceId { get; set; }

        public SyncTaskStatus Status { get; set; }

        public int SyncTaskCount { get; set; }
    }
}
