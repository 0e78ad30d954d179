namespace Cyriro.Mobile.Models.TimeEvent
{
    /// <summary>
    /// Stop is a pause and Start (BeganStep) a resume, the only two events the server knows.
    /// </summary>
    public enum TimeEventStatus
    {
        Paused = 0,
        Stop = Paused,
        Resumed = 1,
        Start = Resumed,
        BeganStep = Resumed
    }
}
