/*
 * Copies the fields shared by every step type between the stored step model and the BaseStep
 * contract, in both directions. The single-step and report-step builders set their own fields
 * first and then call PopulateBaseStepFields. Coordinates and time events are converted by the
 * injected builders, and only when present. Decision steps keep their connection type in the first
 * entry of the model's Values array.
 */
using System;
using System.Linq;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
    public class BaseStepBuilder : IBaseStepBuilder
    {
        /// <summary>
        /// Both directions match the step type against this exact, case-sensitive string to choose
        /// the decision-step handling.
        /// </summary>
        private const string DecisionStepType = "DecisionStep";
        private readonly ICoordinatesBuilder _coordinatesBuilder;
        private readonly ITimeEventBuilder _timeEventBuilder;

        public BaseStepBuilder(ICoordinatesBuilder coordinatesBuilder, ITimeEventBuilder timeEventBuilder, IJobStatusBuilder jobStatusBuilder)
        {
            _coordinatesBuilder = coordinatesBuilder;
            _timeEventBuilder = timeEventBuilder;
        }

        public void PopulateBaseStepFields(BaseStep baseStep, JobInstanceStepModel jobInstanceStepModel)
        {
            // Guids become their default string form here, which Guid.Parse in the reverse method
            // reads back.
            baseStep.UniqueStepId = jobInstanceStepModel.JobInstanceStepId.ToString();
            baseStep.StepId = jobInstanceStepModel.StepId.ToString();
            baseStep.StepType = jobInstanceStepModel.StepType;
            baseStep.StepTitle = jobInstanceStepModel.StepTitle;
            baseStep.StepDescription = jobInstanceStepModel.StepDescription;
            baseStep.Started = jobInstanceStepModel.Created;
            baseStep.Updated = jobInstanceStepModel.Updated;
            baseStep.Completed = jobInstanceStepModel.Completed;
            baseStep.Cancelled = jobInstanceStepModel.Cancelled;
            baseStep.Note = jobInstanceStepModel.Notes;
            baseStep.StepNumber = jobInstanceStepModel.StepNumber;
            baseStep.PreviousUniqueStepId = jobInstanceStepModel.PreviousJobInstanceStepId.ToString();
            // The as cast gives null, without throwing, when the model holds some other
            // IDictionary type.
            baseStep.Metadata = jobInstanceStepModel.Metadata as System.Collections.Generic.Dictionary<string, string>;
            // A null or empty Values array is skipped by the ?.Any() == true test, so
            // ConnectionType stays unset rather than indexing past the end.
            if (jobInstanceStepModel.StepType == DecisionStepType && jobInstanceStepModel.Values?.Any() == true)
            {
                baseStep.ConnectionType = jobInstanceStepModel.Values[0];
            }
            if (jobInstanceStepModel.Location != null)
            {
                baseStep.Coordinates = _coordinatesBuilder.BuildCoordinates(jobInstanceStepModel.Location);
            }
            // BuildTimeEvents returns an IDictionary, so the as cast keeps the result only when it
            // is a Dictionary.
            if (jobInstanceStepModel.TimeEvents != null && jobInstanceStepModel.TimeEvents.Count > 0)
            {
                baseStep.TimeEvents = _timeEventBuilder.BuildTimeEvents(jobInstanceStepModel) as System.Collections.Generic.Dictionary<DateTime, TimeEvent>;
            }
        }

        /// <summary>
        /// Fills the model from a contract step. Started must have a value, and UniqueStepId and
        /// StepId must be valid Guid strings, or Value and Guid.Parse throw.
        /// </summary>
        public void PopulateFieldsFromBaseStep(JobInstanceStepModel jobInstanceStepModel, BaseStep baseStep)
        {
            jobInstanceStepModel.Cancelled = baseStep.Cancelled;
            jobInstanceStepModel.Completed = baseStep.Completed;
            jobInstanceStepModel.Created = baseStep.Started.Value;
            jobInstanceStepModel.JobInstanceStepId = Guid.Parse(baseStep.UniqueStepId);
            jobInstanceStepModel.Metadata = baseStep.Metadata; 
            jobInstanceStepModel.Notes = baseStep.Note;
            jobInstanceStepModel.StepDescription = baseStep.StepDescription;
            jobInstanceStepModel.StepId = Guid.Parse(baseStep.StepId);
            jobInstanceStepModel.StepNumber = baseStep.StepNumber;
            jobInstanceStepModel.StepTitle = baseStep.StepTitle;
            jobInstanceStepModel.StepType = baseStep.StepType;
            // An absent previous step leaves PreviousJobInstanceStepId as it was, and a non-empty
            // string that is not a Guid throws.
            if (!string.IsNullOrEmpty(baseStep.PreviousUniqueStepId))
            {
                jobInstanceStepModel.PreviousJobInstanceStepId = Guid.Parse(baseStep.PreviousUniqueStepId);
            }

            if (baseStep.StepType == DecisionStepType)
            {
                // Replaces Values with a one-item array holding ConnectionType, even when that is
                // null.
                jobInstanceStepModel.Values = new string[] { baseStep.ConnectionType };
            }
            if (baseStep.Coordinates != null)
            {
                jobInstanceStepModel.Location = _coordinatesBuilder.BuildCoordinates(baseStep.Coordinates);
            }
            if (baseStep.TimeEvents != null && baseStep.TimeEvents.Count > 0)
            {
                jobInstanceStepModel.TimeEvents = _timeEventBuilder.BuildTimeEvents(baseStep);
            }
            
            // Updated takes the first set value of Updated, Completed, Cancelled, then Started.
            // For example, with Updated null, Completed 10:05 and Cancelled 10:10, it becomes
            // 10:05, and with all three null it falls back to Started.
            if (baseStep.Updated.HasValue)
            {
                jobInstanceStepModel.Updated = baseStep.Updated.Value;
            }
            else if (baseStep.Completed.HasValue)
            {
                jobInstanceStepModel.Updated = baseStep.Completed.Value;
            }
            else if (baseStep.Cancelled.HasValue)
            {
                jobInstanceStepModel.Updated = baseStep.Cancelled.Value;
            }
            else
            {
                jobInstanceStepModel.Updated = baseStep.Started.Value;
            }
        }
    }
}
