using System;
using Cyriro.Mobile.Models.Sync;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Queued upload of one block of a resource file; mirrors ResourceUploadSyncTask.
    /// </summary>
    public class ResourceUploadSyncTaskTableModel
    {
        [PrimaryKey]
        public Guid SyncTaskId { get; set; }

        [Indexed]
        public Guid JobInstanceId { get; set; }

        [Indexed]
        public Guid ResourceId { get; set; }

        [Indexed]
        public SyncTaskStatus Status { get; set; }

        public long BlockNumber { get; set; }

        public long BlockOffset { get; set; }

        public int BlockSize { get; set; }

        public long NumBlocks { get; set; }

        public long FileLength { get; set; }

        public string Filename { get; set; }

        public string FileContentType { get; set; }

        public string FileExtension { get; set; }

        [Indexed]
        public long? PlatformTaskId { get; set; }

        public int RetryCount { get; set; }

        /// <summary>
        /// Where the block's bytes were written for upload.
        /// </summary>
        public string BlockDataFilePath { get; set; }
    }
}
