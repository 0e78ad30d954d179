/*
 * Workflow template entry with its name and the version currently offered to the user.
 */
namespace WorkfloPlus.Core.WebApi.Workflows.DataContracts
{
   using System;

    public class MyWorkflow
    {
        public Guid TemplateId { get; set; }

        public string Name { get; set; }

        public MyWorkflowVersion WorkflowVersion { get; set; }
    }
}
