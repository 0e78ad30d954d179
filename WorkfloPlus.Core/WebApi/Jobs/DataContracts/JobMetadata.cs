/*
 * Holds the job header that JobInstanceModelBuilder reads: ids it parses as Guids, title,
 * timestamps, status, the current step and pending approvals.
 */
using System;
using System.Collections.Generic;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class JobMetadata
    {
        public string ClientJobId { get; set; }

        public string WorkflowId { get; set; }

        public string WorkflowVersionId { get; set; }

        public string JobTitle { get; set; }

        /// <summary>
        /// Free-form pairs; the scheduled job and task id entries are removed from this before it
        /// is copied to the client model.
        /// </summary>
        public Dictionary<String, String> Metadata { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public JobStatus Status { get; set; }

        public string UserId { get; set; }

        public StepModel CurrentStep { get; set; }

        public ApprovalRequest[] Approvals { get; set; }

        public string AbandonReason { get; set; }
    }
}
