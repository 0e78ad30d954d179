/*
 * Holds a stored approval record: the ids and step details from the request, plus the approver's
 * comment, name, decision and time once it is decided, and a cancelled flag.
 */
using System;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class ApprovalResponse
    {
        public Guid ApprovalId { get; set; }

        public string JobId { get; set; }

        public DateTime Created { get; set; }

        public string[] Recipients { get; set; }

        public string StepId { get; set; }

        public string StepNumber { get; set; }

        public string StepTitle { get; set; }

        public string StepDescription { get; set; }

        public string WorkflowId { get; set; }

        //Added when the record is complete:

        public string ApproverComment { get; set; }

        public string ApproverName { get; set; }

        /// <summary>
        /// Nullable, so an undecided record has no decision at all instead of a false one.
        /// </summary>
        public bool? ApprovalDecision { get; set; }

        public DateTime? ApprovalTime { get; set; }

        public bool Cancelled { get; set; }
    }
}
