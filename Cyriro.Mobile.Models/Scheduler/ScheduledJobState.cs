/*
 * The lifecycle states of a scheduled job, from new through active to completion or abandonment.
 */
namespace Cyriro.Mobile.Models.Scheduler
{
    public enum ScheduledJobState
    {
        New,
        Pending,
        Scheduled,
        ViewedFirst,
        Active,
        ActiveCompletion,
        Abandon
    }
}
