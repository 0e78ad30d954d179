/*
 * Record of one step run inside a job instance. It is linked by id to its parent instance step,
 * its job instance and its step definition, and carries the step's status, timestamps, the answers
 * given and the user who gave them.
 */
using System;
using System.Collections.Generic;

namespace Cyriro.Mobile.Models.Steps
{
    public class ChildStepModel
    {
        public Guid ChildStepId { get; set; }

        public Guid JobInstanceStepId { get; set; }

        public Guid JobInstanceId { get; set; }

        public Guid StepId { get; set; }

        public string StepType { get; set; }

        public string StepTitle { get; set; }

        public string StepDescription { get; set; }

        public JobInstanceStepStatus StepStatus { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public DateTime? Cancelled { get; set; }

        public DateTime? Completed { get; set; }

        /// <summary>
        /// Values and ValueResourceIds have the same shape as the answer and resource-id arrays
        /// that ValidationUtils.Validate checks.
        /// </summary>
        public string[] Values { get; set; }

        public string[] ValueResourceIds { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public IDictionary<string, string> Metadata { get; set; }
    }
}
