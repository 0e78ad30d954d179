using System;

namespace Cyriro.Mobile.Models.Scheduler
{
    public class ScheduledTask
    {
        public string TaskId { get; set; }

        // The local JobInstanceId of the job instance that runs this task.
        public string ClientJobId { get; set; }

        public string ParentScheduledJobId { get; set; }

        public string ArtifactId { get; set; }

        public ScheduledTaskState State { get; set; }

        public DateTime? Updated { get; set; }
    }
}
