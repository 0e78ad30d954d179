namespace Cyriro.Mobile.Models.Job
{
    /// <summary>
    /// Callers use several names for one state. The first name of each value is the one
    /// ToString gives, and it matches Cyriro.TextRenderer.JobStatus.
    /// </summary>
    public enum JobInstanceStatus
    {
        NotStarted = 0,
        Started = NotStarted,
        Active = 1,
        InProgress = Active,
        Paused = 2,
        Completed = 3,
        Complete = Completed,
        COMPLETED = Completed,
        Abandoned = 4,
        Aborted = Abandoned,
        ABANDONED = Abandoned,
        Archived = 5
    }
}
