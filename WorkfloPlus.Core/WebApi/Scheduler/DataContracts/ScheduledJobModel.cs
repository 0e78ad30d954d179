/*
 * Describes a scheduled job as the scheduler API returns it, with its state, timing, assigned
 * users and tasks.
 */
namespace WorkfloPlus.Core.WebApi.Scheduler.DataContracts
{
    using System;
    using System.Collections.Generic;
    using Cyriro.Mobile.Models.Scheduler;

    public class ScheduledJobModel
    {
        public string JobId { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// This is nullable, so a job that has never been updated can carry no value here, unlike
        /// Created.
        /// </summary>
        public DateTime? Updated { get; set; }

        public ScheduledJobState State { get; set; }

        public string Name { get; set; }
        
        public string Description { get; set; }

        public bool Priority { get; set; }

        public DateTime? DueByDate { get; set; }

        public IList<string> AssignedUserIds { get; set; }

        public IList<ScheduledTask> Tasks { get; set; }
    }
}
