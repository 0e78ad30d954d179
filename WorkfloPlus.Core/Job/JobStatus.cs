using Cyriro.Mobile.Models.Job;

namespace WorkfloPlus.Core.Job
{
    /// <summary>
    /// Bounds for ordered comparisons of stored job instance statuses: from QUEUED up to, but not
    /// including, COMPLETED is unfinished.
    /// </summary>
    public static class JobStatus
    {
        public const JobInstanceStatus QUEUED = JobInstanceStatus.NotStarted;

        public const JobInstanceStatus PAUSED = JobInstanceStatus.Paused;

        public const JobInstanceStatus COMPLETED = JobInstanceStatus.Completed;
    }
}
