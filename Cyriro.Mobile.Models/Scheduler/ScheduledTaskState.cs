namespace Cyriro.Mobile.Models.Scheduler
{
    /// <summary>
    /// The service sets the verb and the controller checks the participle of the same state.
    /// </summary>
    public enum ScheduledTaskState
    {
        Start = 0,
        Running = Start,
        Pause = 1,
        Paused = Pause,
        Complete = 2,
        Completed = Complete,
        Abandon = 3,
        Abandoned = Abandon
    }
}
