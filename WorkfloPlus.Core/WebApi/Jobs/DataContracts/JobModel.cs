/*
 * Holds one job as returned by the my-jobs endpoint: server job id, metadata header, completed and
 * cancelled step arrays, packet ids and a hierarchy stack.
 */
using System.Collections.Generic;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class JobModel
    {
        public string JobId { get; set; }

        public JobMetadata Metadata { get; set; }

        public string Team { get; set; }

        public StepModel[] CompletedSteps { get; set; }

        public StepModel[] CancelledSteps { get; set; }

        public string[] PacketIds { get; set; }

        public List<KeyValuePair<string,string>> HierarchyStack { get; set; }
    }
}
