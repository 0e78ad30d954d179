namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// Alert ids of the schedule screen.
    /// </summary>
    public enum Alerts
    {
        GeneralError = 1,
        NetworkError = 2,
        NetworkTimeout = 3,
        Syncing = 4,
        NoTasksForScheduledJob = 5
    }
}
