namespace Cyriro.Mobile.Models.Sync
{
    /// <summary>
    /// Each queue names its states differently: Active, Processing, IN_PROGRESS and Ready are a
    /// task being worked on; Failed, Error, FailedShouldRetry and WaitingToRetryLater a task the
    /// retry services pick up again.
    /// </summary>
    public enum SyncTaskStatus
    {
        Pending = 0,
        Active = 1,
        Processing = Active,
        IN_PROGRESS = Active,
        Ready = Active,
        Failed = 2,
        Error = Failed,
        FailedShouldRetry = Failed,
        WaitingToRetryLater = Failed
    }
}
