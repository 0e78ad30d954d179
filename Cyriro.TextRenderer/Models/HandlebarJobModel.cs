/*
 * A job prepared for a Handlebars template: its metadata, its completed and cancelled steps keyed
 * by string, its team, a hierarchy stack and its exclusion records. Duration is wall-clock time
 * from job creation to the last step completion. ActualDuration adds up each step's pause-adjusted
 * time, taken from whichever of SingleStep or ReportStep is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyriro.TextRenderer.Models
{
    public class HandlebarJobModel
    {
        public string[] PacketIds { get; set; } = null;
        public string JobId { get; set; }
        public JobMetadata Metadata { get; set; }
        public Dictionary<string, HandlebarStepModel> CompletedSteps { get; set; }
        public Dictionary<string, HandlebarStepModel> CancelledSteps { get; set; }
        public string Team { get; set; }
        public Stack<KeyValuePair<string, string>> HierarchyStack { get; set; }
        /// <summary>
        /// Starts empty so callers can add entries without a null check.
        /// </summary>
        public List<JobExclusion> JobExclusion { get; set; } = new List<JobExclusion>();
        public bool Excluded { get; set; }

        public TimeSpan Duration {
            get {
                // Only a Completed job has an end time; any other status gives zero. Metadata must
                // not be null.
                if (Metadata.Status != JobStatus.Completed)
                    return TimeSpan.Zero;

                // A null DateTime? sorts below any value, so descending order puts the latest
                // completion first. The result is null only when there are no steps or none has a
                // completion time.
                var jobCompletedTime = CompletedSteps.Select(e => e.Value.SingleStep?.Completed ?? e.Value.ReportStep?.Completed).OrderByDescending(e => e).FirstOrDefault();
                if (!jobCompletedTime.HasValue)
                    return TimeSpan.Zero;

                // Measured from the job's creation, not from the first step's start.
                return jobCompletedTime.Value - Metadata.Created;
            }
        }

        /// <summary>
        /// Null if any step's ActualDuration is null. For example, steps of 20 and 10 minutes give
        /// 30 minutes.
        /// </summary>
        public TimeSpan? ActualDuration {
            get {
                var duration = TimeSpan.Zero;
                if (CompletedSteps == null)
                    return duration;

                IEnumerable<KeyValuePair<string, HandlebarStepModel>> allSteps = CompletedSteps;
                if (CancelledSteps != null)
                    allSteps = allSteps.Concat(CancelledSteps);

                foreach (var s in allSteps) {
                    // The cast gives both branches the type BaseStep so that ?? compiles.
                    // SingleStep is preferred, and an entry with neither step throws.
                    var sd = ((BaseStep)s.Value.SingleStep ?? s.Value.ReportStep).ActualDuration;
                    if (!sd.HasValue)
                        return null;
                    duration = duration.Add(sd.Value);
                }

                return duration;
            }
        }
    }
}
