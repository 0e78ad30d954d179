/*
 * Holds the fields that SingleStep and ReportStep share: step identity, links to the previous
 * step, user, connection type, lifecycle timestamps, note, location and free-form metadata.
 * JobInstanceStepModelBuilder hands a step as this base type to
 * IBaseStepBuilder.PopulateFieldsFromBaseStep.
 */
using System;
using System.Collections.Generic;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public abstract class BaseStep
    {
        public string StepTitle { get; set; }

        public string StepDescription { get; set; }

        public string StepType { get; set; }

        public string UniqueStepId { get; set; }

        public string PreviousUniqueStepId { get; set; }

        public int StepNumber { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public string StepId { get; set; }

        public string ConnectionType { get; set; }

        public DateTime? Started { get; set; }

        public DateTime? Updated { get; set; }

        public DateTime? Completed { get; set; }

        public DateTime? Cancelled { get; set; }

        /// <summary>
        /// Keyed by timestamp, so two events with the same DateTime cannot both be stored.
        /// </summary>
        public Dictionary<DateTime, TimeEvent> TimeEvents { get; set; }

        public string Note { get; set; }

        public string[] NoteResourceFilenames { get; set; }

        public Coordinates Coordinates { get; set; }

        public Dictionary<String, String> Metadata { get; set; }
    }
}
