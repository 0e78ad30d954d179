using System;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Workflow version row; mirrors JobVersionModel, with Id holding the VersionId.
    /// </summary>
    public class JobVersionTableModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid JobId { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public long FileSizeInBytes { get; set; }

        public DateTime LastUpdated { get; set; }

        public string AuthorUserName { get; set; }
    }
}
