using System;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Queued download of a workflow file; mirrors WorkflowFileSyncTask.
    /// </summary>
    public class WorkflowFileSyncTaskTableModel
    {
        [PrimaryKey]
        public Guid SyncTaskId { get; set; }

        [Indexed]
        public Guid JobId { get; set; }

        [Indexed]
        public Guid VersionId { get; set; }

        /// <summary>
        /// Id of the request in the platform sync queue.
        /// </summary>
        public string PlatformSyncQueueRequestId { get; set; }
    }
}
