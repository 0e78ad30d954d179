/*
 * Records one pending sync of a job instance by id, together with its current status.
 */
using System;

namespace Cyriro.Mobile.Models.Sync
{
    public class JobInstanceSyncTask
    {
        public Guid SyncTaskId { get; set; }

        public Guid JobInstanceId { get; set; }

        public SyncTaskStatus Status { get; set; }
    }
}
