/*
 * Describes one version of a job: its id, version label, description, file size in bytes, last
 * update time and author's user name.
 */
using System;

namespace Cyriro.Mobile.Models.Job
{
    public class JobVersionModel
    {
        public Guid VersionId { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public long FileSizeInBytes { get; set; }

        public DateTime LastUpdated { get; set; }

        public string AuthorUserName { get; set; }
    }
}
