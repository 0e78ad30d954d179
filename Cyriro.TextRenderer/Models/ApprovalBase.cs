/*
 * Plain data holder that pairs an approval's recipients with the ids and titles of its job, step
 * and workflow; it has no behaviour.
 */
namespace Cyriro.TextRenderer.Models
{
    public class ApprovalBase
    {
        public string JobId { get; set; }
        public string[] Recipients { get; set; }
        public string StepId { get; set; }
        public string StepTitle { get; set; }
        public string WorkflowId { get; set; }
        public string WorkflowTitle { get; set; }
        public string JobTitle { get; set; }
    }
}
