/*
 * Holds one step of a job instance as plain data. It records the ids that tie the step to its
 * instance and its step definition, and its place in the run: number, loop iteration and previous
 * step. It also holds status and timestamps, the values and notes entered, who entered them and
 * where, approval state, time events and child steps. Only TimeEvents has a default; every other
 * reference member, including Values, Metadata and ChildStepModels, stays null until assigned.
 */
using System;
using System.Collections.Generic;
using Cyriro.Mobile.Models.Approval;
using Cyriro.Mobile.Models.TimeEvent;

namespace Cyriro.Mobile.Models.Steps
{
    public class JobInstanceStepModel
    {
        public Guid JobInstanceStepId { get; set; }

        public Guid JobInstanceId { get; set; }

        public Guid StepId { get; set; }

        public int StepNumber { get; set; }

        public string StepType { get; set; }

        public string StepTitle { get; set; }

        public string StepDescription { get; set; }

        public JobInstanceStepStatus StepStatus { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public DateTime? Cancelled { get; set; }

        public DateTime? Completed { get; set; }

        public Guid? PreviousJobInstanceStepId { get; set; }

        /// <summary>
        /// Null where the step is not part of a loop or the value is not set; nothing here ties it
        /// to PreviousJobInstanceStepId.
        /// </summary>
        public int? LoopIteration { get; set; }

        public string[] Values { get; set; }

        public string[] ValueResourceIds { get; set; }

        public string Notes { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public IDictionary<string, string> Metadata { get; set; }

        public Coordinates Location { get; set; }

        public Guid? ApprovalId { get; set; }

        public ApprovalStatus? ApprovalStatus { get; set; }

        // Never null: resume and pause append to it and the Handlebars builder iterates it.
        public IDictionary<DateTime, TimeEventStatus> TimeEvents { get; set; } = new Dictionary<DateTime, TimeEventStatus>();

        public IList<ChildStepModel> ChildStepModels { get; set; }

        /// <summary>
        /// A list of pairs rather than a dictionary, so keys may repeat and their order is kept.
        /// </summary>
        public List<KeyValuePair<string, string>> HierarchyStack { get; set; }
    }
}
