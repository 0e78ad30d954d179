using Cyriro.Mobile.Models.Download;
using System;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Entity to be persisted in sqlite db
    /// </summary>
    public class DownloadTaskTableModel
    {
        /// <summary>
        /// (PK) Unique Id of the download task in db
        /// </summary>
        [PrimaryKey]
        public Guid DownloadTaskId { get; set; }

        /// <summary>
        /// Id of the download task in the device's Download Manager
        /// </summary>
        [Indexed]
        public long PlatformDownloadId { get; set; }

        /// <summary>
        /// Defines the way in which this task is being processed
        /// </summary>
        public DownloadTaskType Type { get; set; }

        /// <summary>
        /// Version Id related to the download task
        /// </summary>
        [Indexed]
        public Guid VersionId { get; set; }

        /// <summary>
        /// Job Id related to the download task
        /// </summary>
        [Indexed]
        public Guid JobId { get; set; }

        /// <summary>
        /// Url used to access the file to be downloaded
        /// </summary>
        public string RequestUrl { get; set; }

        /// <summary>
        /// Collection Id of the collection to be downloaded (only if its a collection)
        /// </summary>
        [Indexed]
        public string CollectionId { get; set; }

        /// <summary>
        /// Collection FileName used when saving collection to fs
        /// </summary>
        public string CollectionFileName { get; set; }
    }
}
