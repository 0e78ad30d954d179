/*
 * Holds the job, step and workflow details of one approval, with the list of recipients it is
 * addressed to.
 */
namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class ApprovalRequest
    {
        public string JobId { get; set; }

        public string JobTitle { get; set; }

        public string[] Recipients { get; set; }

        public string StepId { get; set; }

        public string StepTitle { get; set; }

        public string StepDescription { get; set; }

        public string WorkflowId { get; set; }

        public string WorkflowTitle { get; set; }
    }
}
