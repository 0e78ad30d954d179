/*
 * Describes one instance of a job, tied to the job and to the version it runs. It records the
 * instance's status, its creation and update times, optional scheduling and server ids, an abandon
 * reason and free-form key-value metadata.
 */
using System;
using System.Collections.Generic;

namespace Cyriro.Mobile.Models.Job
{
    public class JobInstanceModel
    {
        public Guid JobInstanceId { get; set; }

        /// <summary>
        /// JobId and JobVersionId point to the job and to the exact version this instance runs.
        /// </summary>
        public Guid JobId { get; set; }

        public Guid JobVersionId { get; set; }

        public string Name { get; set; }

        public JobInstanceStatus Status { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime LastUpdatedDate { get; set; }

        public DateTime? ScheduledDate { get; set; }

        public string ScheduledJobId { get; set; }

        public string ScheduledTaskId { get; set; }

        public string ServerJobInstanceId { get; set; }

        public string AbandonReason { get; set; }

        public IDictionary<string, string> Metadata { get; set; }
    }
}
