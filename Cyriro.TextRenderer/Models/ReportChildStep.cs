/*
 * One child entry listed in ReportStep.Steps. Unlike BaseStep, its ids are Guids and its
 * StepNumber is a string, and it carries its own value fields.
 */
using System;

namespace Cyriro.TextRenderer.Models
{
    public class ReportChildStep
    {
        public Guid StepId { get; set; }
        public Guid UniqueStepId { get; set; }

        public string[] ValueResourceIds { get; set; }
        public string[] Values { get; set; }

        public string Value { get; set; }
        public string StepTitle { get; set; }
        public string StepDescription { get; set; }
        public string StepType { get; set; }
        public string StepNumber { get; set; }
    }
}
