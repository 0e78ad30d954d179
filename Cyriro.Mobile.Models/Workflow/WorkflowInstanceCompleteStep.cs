/*
 * Carries the metadata, keyed by name, sent when completing a workflow step.
 */
using System.Collections.Generic;

namespace Cyriro.Mobile.Models.Workflow
{
    public class WorkflowInstanceCompleteStep
    {
        public IDictionary<string, object> Metadata { get; set; }
    }
}
