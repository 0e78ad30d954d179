/*
 * Events recorded in BaseStep.TimeEvents.
 */
namespace Cyriro.TextRenderer
{
    public enum TimeEvent
    {
        /// <summary>
        /// Only Paused and Resumed are handled by BaseStep.ActualDuration; the other two throw
        /// there.
        /// </summary>
        Paused,
        Resumed,
        TimerStarted,
        TimerStopped
    }
} 
