/*
 * SQLite row for a queued sync request, keyed by SyncTaskId, with an index on Status so tasks can
 * be selected by status without scanning the table.
 */
using System;
using Cyriro.Mobile.Models.Sync;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Queued post or put of serialized data; mirrors PostDataSyncTask.
    /// </summary>
    public class PostDataSyncTaskTableModel
    {
        [PrimaryKey]
        public Guid SyncTaskId { get; set; }

        /// <summary>
        /// sqlite-net stores the enum as its integer value.
        /// </summary>
        public SyncTaskType SyncTaskType { get; set; }

        [Indexed]
        public SyncTaskStatus Status { get; set; }

        public string ArtifactId { get; set; }

        public string RequestUrl { get; set; }

        public string DataModel { get; set; }

        public int RetryCount { get; set; }
    }
}
