namespace Cyriro.Mobile.Models.Steps
{
    /// <summary>
    /// A started step is open (Unmodified, InProgress and Current name the same state); a
    /// cancelled step and an abandoned one from the server are also one state.
    /// </summary>
    public enum JobInstanceStepStatus
    {
        InProgress = 0,
        Unmodified = InProgress,
        Current = InProgress,
        Completed = 1,
        Complete = Completed,
        Cancelled = 2,
        Abandoned = Cancelled
    }
}
