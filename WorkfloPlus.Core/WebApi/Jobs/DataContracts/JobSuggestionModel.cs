/*
 * Holds one workflow suggested to be started, with a probability score, a reason and extra
 * metadata, as returned by the suggestions endpoint.
 */
using System;
using System.Collections.Generic;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class JobSuggestionModel
    {
        public string WorkflowTitle { get; set; }

        public Guid WorkflowId { get; set; }

        public double Probability { get; set; }

        public string Reason { get; set; }

        public Dictionary<string, string> Metadata { get; set; }

    }
}
