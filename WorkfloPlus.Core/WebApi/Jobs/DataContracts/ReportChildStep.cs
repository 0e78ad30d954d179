using System;
using System.Collections.Generic;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class ReportChildStep
    {
        public Guid StepId { get; set; }

        /// <summary>
        /// Becomes the local ChildStepId. StepId keeps the workflow-level step id.
        /// </summary>
        public Guid UniqueStepId { get; set; }

        public string[] ValueResourceIds { get; set; }

        public string[] Values { get; set; }

        /// <summary>
        /// This should only be used for display purposes
        /// </summary>
        public string StepTitle { get; set; }

        /// <summary>
        /// This should only be used for display purposes
        /// </summary>
        public string StepDescription { get; set; }

        /// <summary>
        /// Captured and/or Prefilled
        /// </summary>
        public string StepType { get; set; }

        /// <summary>
        /// A string here, whereas BaseStep.StepNumber is an int.
        /// </summary>
        public string StepNumber { get; set; }

        public IDictionary<String, String> Metadata { get; set; }
    }
}
