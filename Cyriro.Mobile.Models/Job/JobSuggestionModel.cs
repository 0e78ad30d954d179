using System;
using System.Collections.Generic;

namespace Cyriro.Mobile.Models.Job
{
    /// <summary>
    /// Mapped by name to and from the server suggestion and its table row.
    /// </summary>
    public class JobSuggestionModel
    {
        public string WorkflowTitle { get; set; }

        public Guid WorkflowId { get; set; }

        public double Probability { get; set; }

        public string Reason { get; set; }

        public IDictionary<string, string> Metadata { get; set; }
    }
}
