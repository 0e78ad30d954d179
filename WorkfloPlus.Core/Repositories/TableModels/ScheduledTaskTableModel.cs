using System;
using Cyriro.Mobile.Models.Scheduler;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Task of a scheduled job; mirrors ScheduledTask.
    /// </summary>
    public class ScheduledTaskTableModel
    {
        [PrimaryKey]
        public string TaskId { get; set; }

        [Indexed]
        public string ParentScheduledJobId { get; set; }

        /// <summary>
        /// Id of the job instance started for this task.
        /// </summary>
        [Indexed]
        public string ClientJobId { get; set; }

        public string ArtifactId { get; set; }

        public ScheduledTaskState State { get; set; }

        public DateTime? Updated { get; set; }
    }
}
