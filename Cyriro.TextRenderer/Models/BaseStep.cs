/*
 * The shared state of one workflow step: ids, user, device, timestamps, note, coordinates, parent
 * step, approval and metadata. It also works out two measures of time. Duration is the span from
 * Started to Completed. ActualDuration starts from Duration and removes each paused interval
 * recorded in TimeEvents, walking the events in time order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyriro.TextRenderer.Models
{
    public class BaseStep
    {
        public string UniqueStepId { get; set; }
        public string PreviousUniqueStepId { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string DeviceId { get; set; }
        public string StepId { get; set; }
        public int StepNumber { get; set; }
        public string StepTitle { get; set; }
        public string StepDescription { get; set; }
        public string StepType { get; set; }
        public string ConnectionType { get; set; }
        public DateTime? Started { get; set; }
        public DateTime? Completed { get; set; }
        public DateTime? Updated { get; set; }
        public DateTime? Cancelled { get; set; }
        /// <summary>
        /// Keyed by when each event happened, so two events can't share one instant.
        /// </summary>
        public Dictionary<DateTime, TimeEvent> TimeEvents { get; set; }
        public string Note { get; set; }
        public string[] NoteResourceFilenames { get; set; }
        public Coordinates Coordinates { get; set; }
        public string ParentStepId { get; set; }
        public string ParentUniqueStepId { get; set; }
        public string ParentStepTitle { get; set; }
        public string ParentStepDescription { get; set; }
        public string ApprovalId { get; set; }
        public string ApprovalStatus { get; set; }
        public Dictionary<string, string> Metadata { get; set; }

        /// <summary>
        /// Zero unless both Started and Completed are set.
        /// </summary>
        public TimeSpan Duration {
            get {
                if (!Completed.HasValue)
                    return TimeSpan.Zero;
                else if (!Started.HasValue)
                    return TimeSpan.Zero;
                return Completed.Value - Started.Value;
            }
        }

        /// <summary>
        /// For example, a step that starts at 10:00 and completes at 10:30, paused at 10:05 and
        /// resumed at 10:15, gives 20 minutes.
        /// </summary>
        public TimeSpan? ActualDuration {
            get {
                var actualDuration = Duration;
                // A zero Duration (unfinished or unstarted) or no events means there is nothing to
                // subtract.
                if (actualDuration == TimeSpan.Zero || TimeEvents == null)
                    return actualDuration;

                DateTime? timeEventPauseStart = null;

                // Sorting by timestamp pairs each Resumed with the Paused before it. A second
                // Paused before a Resumed replaces the earlier start, and a final Paused with no
                // Resumed leaves that time counted.
                foreach (var e in TimeEvents.OrderBy(e => e.Key)) {
                    switch (e.Value) {
                        case TimeEvent.Paused:
                            timeEventPauseStart = e.Key;
                            break;
                        case TimeEvent.Resumed:
                            // A Resumed with no open pause makes the result undefined, so null is
                            // returned.
                            if (timeEventPauseStart == null)
                                return null;
                            actualDuration = actualDuration.Subtract(e.Key - timeEventPauseStart.Value);
                            timeEventPauseStart = null;
                            break;
                        default:
                            // TimerStarted and TimerStopped also land here and throw.
                            throw new Exception($"Unknown TimeEvent type {e.Value}");
                    }
                }
                return actualDuration;                
            }
        }
    }
}
