/*
 * Descriptive state of a job. HandlebarJobModel reads Status to decide whether it has a duration
 * and Created as that duration's starting point. It also carries workflow ids, schedule, free-form
 * metadata, the current step, an abandon reason and approval requests.
 */
using System;
using System.Collections.Generic;

namespace Cyriro.TextRenderer.Models
{
    public class JobMetadata
    {
        public string ClientJobId { get; set; }
        public string WorkflowId { get; set; }
        public string WorkflowVersionId { get; set; }
        public string JobTitle { get; set; }
        public ScheduleJob Schedule { get; set; }
        public Dictionary<string, string> Metadata { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public DateTime Modified { get; set; }
        public JobStatus Status { get; set; }
        public string UserId { get; set; }
        public HandlebarStepModel CurrentStep { get; set; }
        /// <summary>
        /// Presumably set when Status is Abandoned.
        /// </summary>
        public string AbandonReason { get; set; }
        public ApprovalRequest[] Approvals { get; set; }
        public string Username { get; set; }
    }
}
