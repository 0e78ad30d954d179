/*
 * An approval request built from an ApprovalBase. It takes over that base's job, step and workflow
 * fields, and adds the approver's reply, the decision and the timing.
 */
using System;

namespace Cyriro.TextRenderer.Models
{
    public class ApprovalRequest : ApprovalBase
    {
        public Guid ApprovalId { get; set; }
        public string ApproverComment { get; set; }
        public string ApproverName { get; set; }
        /// <summary>
        /// Null while the decision is still open; true or false once the approver has decided.
        /// </summary>
        public bool? ApprovalDecision { get; set; }
        /// <summary>
        /// Set to the UTC time when the object is constructed.
        /// </summary>
        public DateTime Created { get; set; } = DateTime.UtcNow;
        public DateTime? ApprovalTime { get; set; }
        public string Team { get; set; }
        public bool Cancelled { get; set; } = false;

        /// <summary>
        /// Assigns the seven shared fields from approvalBase; passing null throws a
        /// NullReferenceException.
        /// </summary>
        public ApprovalRequest(ApprovalBase approvalBase) {
            JobId = approvalBase.JobId;
            Recipients = approvalBase.Recipients;
            StepId = approvalBase.StepId;
            StepTitle = approvalBase.StepTitle;
            WorkflowId = approvalBase.WorkflowId;
            WorkflowTitle = approvalBase.WorkflowTitle;
            JobTitle = approvalBase.JobTitle;
        }
    } 
}
