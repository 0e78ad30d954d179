using System;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Workflow (job) row; mirrors JobModel, with Id holding the JobId. The version is kept in
    /// JobVersionTableModel.
    /// </summary>
    public class JobTableModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid ActiveVersionId { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Soft delete: set when the workflow is no longer available to the user.
        /// </summary>
        [Indexed]
        public bool IsDeleted { get; set; }
    }
}
