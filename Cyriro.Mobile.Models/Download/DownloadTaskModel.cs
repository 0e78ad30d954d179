using System;

namespace Cyriro.Mobile.Models.Download
{
    /// <summary>
    /// Mirrors DownloadTaskTableModel, which it is mapped to and from.
    /// </summary>
    public class DownloadTaskModel
    {
        public Guid DownloadTaskId { get; set; }

        public long PlatformDownloadId { get; set; }

        public DownloadTaskType Type { get; set; }

        public Guid VersionId { get; set; }

        public Guid JobId { get; set; }

        public string RequestUrl { get; set; }

        public string CollectionId { get; set; }

        public string CollectionFileName { get; set; }
    }
}
