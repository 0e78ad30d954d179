using System;
using Cyriro.Mobile.Models.Sync;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Queued upload of a job instance; mirrors JobInstanceSyncTask.
    /// </summary>
    public class JobInstanceSyncTaskTableModel
    {
        [PrimaryKey]
        public Guid SyncTaskId { get; set; }

        [Indexed]
        public Guid JobInstanceId { get; set; }

        [Indexed]
        public SyncTaskStatus Status { get; set; }

        public int RetryCount { get; set; }

        /// <summary>
        /// Id of the task in the platform sync queue; null until it is handed over.
        /// </summary>
        [Indexed]
        public long? PlatformTaskId { get; set; }
    }
}
