/*
 * Tracks a block-by-block upload of one resource file for a job instance. It holds the file's
 * name, content type, extension and length, the block size and block count, and the current
 * block's number and byte offset, with a status and an optional platform task id.
 */
using System;

namespace Cyriro.Mobile.Models.Sync
{
    public class ResourceUploadSyncTask
    {
        public Guid SyncTaskId { get; set; }

        public Guid JobInstanceId { get; set; }

        public Guid ResourceId { get; set; }

        public SyncTaskStatus Status { get; set; }

        public long BlockNumber { get; set; }

        public long BlockOffset { get; set; }

        public int BlockSize { get; set; }

        public long NumBlocks { get; set; }

        public long FileLength { get; set; }

        public string Filename { get; set; }

        public string FileContentType { get; set; }

        public string FileExtension { get; set; }

        public long? PlatformTaskId { get; set; }
    }
}
