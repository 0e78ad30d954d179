using System;

namespace Cyriro.Mobile.Models.WorkSummary
{
    public class WorkflowSuggestionModel
    {
        public Guid WorkflowId { get; set; }

        public string Title { get; set; }
    }
}
