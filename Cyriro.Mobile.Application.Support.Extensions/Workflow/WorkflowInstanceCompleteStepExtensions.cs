/*
 * Reads a workflow step's InternalIndex from its Metadata dictionary.
 */
using Cyriro.Mobile.Models.Workflow;
using JetBrains.Annotations;

namespace Cyriro.Mobile.Application.Support.Extensions.Workflow
{
    public static class WorkflowInstanceCompleteStepExtensions
    {
        [Pure]
        public static long InternalIndex(this WorkflowInstanceCompleteStep workflowInstanceCompleteStep)
        {
            // The result stays -1 when Metadata is null, the key is absent, or the value is not a
            // boxed long; an int value also gives -1.
            var index = -1L;
            if (workflowInstanceCompleteStep.Metadata?.ContainsKey("InternalIndex") == true && workflowInstanceCompleteStep.Metadata["InternalIndex"] is long)
                index = (long)workflowInstanceCompleteStep.Metadata["InternalIndex"];
            return index;
        }
    }
}
