using System;

namespace Cyriro.Mobile.Models.WorkSummary
{
    public class WorkflowSuggestionModel
    {
        public Guid WorkflowId { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Why the server suggests it (e.g. a scheduled job), so the dashboard can show one per reason.
        /// </summary>
        public string Reason { get; set; }
    }
}
