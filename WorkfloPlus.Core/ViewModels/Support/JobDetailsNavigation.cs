using System;
using System.Collections.Generic;

namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// What the job details screen is opened for: a job, optionally one of its instances or a
    /// scheduled job, with the title and metadata for a new instance.
    /// </summary>
    public class JobDetailsNavigation
    {
        public Guid JobId { get; set; }

        public Guid? JobInstanceId { get; set; }

        public string Title { get; set; }

        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();

        public string ScheduledJobId { get; set; }
    }
}
