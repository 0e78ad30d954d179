/*
 * Carries one scheduled job as a work summary lists it: id, title, state, optional due and update
 * times, and overdue and priority flags. Both flags are stored values, not worked out from the
 * dates.
 */
using System;
using Cyriro.Mobile.Models.Scheduler;

namespace Cyriro.Mobile.Models.WorkSummary
{
    public class WorkSummaryScheduledJobModel
    {
        public string ScheduledJobId { get; set; }

        public string Title { get; set; }

        public ScheduledJobState Status { get; set; }

        public DateTime? DueByDate { get; set; }

        public DateTime? Updated { get; set; }

        public bool IsOverdue { get; set; }

        public bool Priority { get; set; }
    }
}
