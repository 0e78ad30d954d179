namespace WorkfloPlus.Droid.Fragments.Schedule
{
    /// <summary>
    /// Item types in the scheduled jobs list
    /// </summary>
    public enum ItemType
    {
        Header,
        Loader,
        Suggestion,
        ScheduledJob,
        Workflow,
        NoJobs,
        SyncStatus
    }
}
