/*
 * Turns the mobile app's job and step models into the Handlebars template models that StepBase
 * renders step descriptions against. ConvertToHandlebarJobModel fills the job header and metadata,
 * then runs each completed and cancelled step through ConvertToHandlebarStepModel, keyed by step
 * id. A step becomes a ReportStep with its children when it is a group step, and a SingleStep
 * otherwise. Both kinds share the time-event mapping, which reduces each event to a started or a
 * stopped timer. Metadata dictionaries passed in are copied into new ones, so later edits to the
 * caller's maps do not reach the template model.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Cyriro.Mobile.Models.Job;
    using Cyriro.Mobile.Models.Steps;
    using Cyriro.TextRenderer;
    using Cyriro.TextRenderer.Models;

    /// <summary>
    /// Provides model building methods for converting to Handlebars job and step models
    /// </summary>
    public static class HandlebarModelBuilder
    {
        /// <summary>
        /// stepModels and cancelledStepModels must not be null, since ForEach is called on them
        /// directly. jobMetadata may be null and then gives an empty map, and a null
        /// currentStepModel gives an empty CurrentStep rather than null.
        /// </summary>
        public static HandlebarJobModel ConvertToHandlebarJobModel(string teamName,
            JobInstanceModel jobModel,
            JobInstanceStepModel currentStepModel,
            string userId, 
            string userName,
            List<JobInstanceStepModel> stepModels,
            List<JobInstanceStepModel> cancelledStepModels, 
            IDictionary<string, string> jobMetadata)
        {
            // Status is mapped through its member name, so the two enums must share names; a name
            // that JobStatus lacks makes Enum.Parse throw ArgumentException. JobId and step ids
            // become strings here.
            var handlebarJobModel = new HandlebarJobModel
            {
                JobId = jobModel.JobId.ToString(),
                Team = teamName,
                CompletedSteps = new Dictionary<string, HandlebarStepModel>(),
                CancelledSteps = new Dictionary<string, HandlebarStepModel>(),
                Metadata = new JobMetadata
                {
                    JobTitle = jobModel.Name,
                    Created = jobModel.CreatedDate,
                    Updated = jobModel.LastUpdatedDate,
                    CurrentStep = ConvertToHandlebarStepModel(currentStepModel),
                    Schedule = new ScheduleJob
                    {
                        ScheduleId = jobModel.ScheduledJobId,
                        Start = jobModel.ScheduledDate
                    },
                    UserId = userId,
                    Username = userName,
                    Status = (JobStatus)Enum.Parse(typeof(JobStatus), jobModel.Status.ToString()),
                    AbandonReason = jobModel.AbandonReason,
                    Metadata = jobMetadata != null 
                        ? new Dictionary<string, string>(jobMetadata) 
                        : new Dictionary<string, string>()
                }
            };

            // Later entries overwrite earlier ones with the same StepId, so duplicates never
            // throw. For two models that both have id X, CompletedSteps[X.ToString()] ends up
            // holding the second model's conversion.
            stepModels.ForEach(sm =>
            {
                var hsm = ConvertToHandlebarStepModel(sm);
                if (handlebarJobModel.CompletedSteps.ContainsKey(sm.StepId.ToString()))
                {
                    handlebarJobModel.CompletedSteps[sm.StepId.ToString()] = hsm;
                }
                else
                {
                    handlebarJobModel.CompletedSteps.Add(sm.StepId.ToString(), hsm);
                }
            });

            // Cancelled steps go into their own map under the same last-wins rule. The two maps
            // are independent, so one step id can appear in both CompletedSteps and
            // CancelledSteps.
            cancelledStepModels.ForEach(sm =>
            {
                var hsm = ConvertToHandlebarStepModel(sm);
                if (handlebarJobModel.CancelledSteps.ContainsKey(sm.StepId.ToString()))
                {
                    handlebarJobModel.CancelledSteps[sm.StepId.ToString()] = hsm;
                }
                else
                {
                    handlebarJobModel.CancelledSteps.Add(sm.StepId.ToString(), hsm);
                }
            });
            return handlebarJobModel;
        }

        /// <summary>
        ///     Converts JobInstanceStepModels to the Handlebars template model
        /// </summary>
        /// <param name="jobInstanceStepModel">Job step model to convert</param>
        public static HandlebarStepModel ConvertToHandlebarStepModel (JobInstanceStepModel jobInstanceStepModel)
        {
            // A null step yields an empty model rather than null, so CurrentStep and the templates
            // get an object even when there is no current step.
            if (jobInstanceStepModel == null)
            {
                return new HandlebarStepModel();
            }

            // The match is exact and case-sensitive. Any other StepType, including null, falls
            // through to SingleStep. Group steps get no Value fields, and their Steps is null when
            // ChildStepModels is null.
            if (jobInstanceStepModel.StepType == "GroupStep")
            {
                // The unique, previous-unique and parent ids and titles are set to empty strings
                // here, and the device, connection type, coordinates and parent id to null. Only
                // the fields read from jobInstanceStepModel carry data.
                return new HandlebarStepModel
                {
                    ReportStep = new ReportStep
                    {
                        StepId = jobInstanceStepModel.StepId.ToString(),
                        StepTitle = jobInstanceStepModel.StepTitle,
                        StepDescription = jobInstanceStepModel.StepDescription,
                        UniqueStepId = "",
                        PreviousUniqueStepId = "",
                        UserId = jobInstanceStepModel.UserId,
                        UserName = jobInstanceStepModel.UserName,
                        DeviceId = null,
                        StepNumber = jobInstanceStepModel.StepNumber,
                        StepType = jobInstanceStepModel.StepType,
                        ConnectionType = null,
                        Started = jobInstanceStepModel.Created,
                        Completed = jobInstanceStepModel.Completed,
                        Updated = jobInstanceStepModel.Updated,
                        Cancelled = jobInstanceStepModel.Cancelled,
                        TimeEvents = ConvertTimeEventToProcedurePro(jobInstanceStepModel.TimeEvents),
                        Note = jobInstanceStepModel.Notes,
                        NoteResourceFilenames = null,
                        Coordinates = null,
                        ParentStepId = null,
                        ParentUniqueStepId = "",
                        ParentStepTitle = "",
                        ParentStepDescription = "",
                        ApprovalId = jobInstanceStepModel.ApprovalId?.ToString(),
                        ApprovalStatus = jobInstanceStepModel.ApprovalStatus?.ToString(),
                        Metadata = jobInstanceStepModel.Metadata != null
                            ? new Dictionary<string, string>(jobInstanceStepModel.Metadata)
                            : new Dictionary<string, string>(),
                        Steps = jobInstanceStepModel.ChildStepModels != null
                            ? ConvertChildStepsToProcedurePro(jobInstanceStepModel.ChildStepModels)
                            : null,
                        LoopIteration = jobInstanceStepModel.LoopIteration
                    }
                };
            }

            // Values are joined with commas into Value, so ["12", "ok"] gives "12,ok". Null Values
            // gives Value "" while Values itself stays null.
            return new HandlebarStepModel
            {
                SingleStep = new SingleStep
                {
                    StepId = jobInstanceStepModel.StepId.ToString(),
                    StepTitle = jobInstanceStepModel.StepTitle,
                    StepDescription = jobInstanceStepModel.StepDescription,
                    UniqueStepId = "",
                    PreviousUniqueStepId = "",
                    UserId = jobInstanceStepModel.UserId,
                    UserName = jobInstanceStepModel.UserName,
                    DeviceId = null,
                    StepNumber = jobInstanceStepModel.StepNumber,
                    StepType = jobInstanceStepModel.StepType,
                    ConnectionType = null,
                    Started = jobInstanceStepModel.Created,
                    Completed = jobInstanceStepModel.Completed,
                    Updated = jobInstanceStepModel.Updated,
                    Cancelled = jobInstanceStepModel.Cancelled,
                    TimeEvents = ConvertTimeEventToProcedurePro(jobInstanceStepModel.TimeEvents),
                    Note = jobInstanceStepModel.Notes,
                    NoteResourceFilenames = null,
                    Coordinates = null,
                    ParentStepId = null,
                    ParentUniqueStepId = "",
                    ParentStepTitle = "",
                    ParentStepDescription = "",
                    ApprovalId = jobInstanceStepModel.ApprovalId?.ToString(),
                    ApprovalStatus = jobInstanceStepModel.ApprovalStatus?.ToString(),
                    Metadata = jobInstanceStepModel.Metadata != null
                        ? new Dictionary<string, string>(jobInstanceStepModel.Metadata)
                        : new Dictionary<string, string>(),
                    Value = jobInstanceStepModel.Values != null ? string.Join(",", jobInstanceStepModel.Values) : "",
                    Values = jobInstanceStepModel.Values,
                    ValueResourceIds = jobInstanceStepModel.ValueResourceIds
                }
            };
        }
        
        /// <summary>
        /// Every status other than BeganStep maps to TimerStopped, so {t1: BeganStep, t2: any other
        /// status} becomes {t1: TimerStarted, t2: TimerStopped}, with the timestamps kept as keys.
        /// timeEvents must not be null, because the LINQ query throws ArgumentNullException on a
        /// null source.
        /// </summary>
        private static Dictionary<System.DateTime, TimeEvent> ConvertTimeEventToProcedurePro(IDictionary<System.DateTime, Models.TimeEvent.TimeEventStatus> timeEvents)
        {
            var dictionary = new Dictionary<System.DateTime, TimeEvent>();
            foreach (var convertedTimeEvent in from timeEvent in timeEvents 
                let tStatus = timeEvent.Value.Equals(Models.TimeEvent.TimeEventStatus.BeganStep) ? TimeEvent.TimerStarted : TimeEvent.TimerStopped 
                select (timeEvent, tStatus))
            {
                // Item1 is the source key-value pair and Item2 the mapped timer status.
                var timestamp = convertedTimeEvent.Item1.Key;
                var timeEventStatus = convertedTimeEvent.Item2;
                dictionary.Add(timestamp, timeEventStatus);
            }
            return dictionary;
        }

        /// <summary>
        /// Keeps the input order. Callers check ChildStepModels for null before calling, so this
        /// expects a non-null list.
        /// </summary>
        private static ReportChildStep[] ConvertChildStepsToProcedurePro(IList<ChildStepModel> childStepModels)
        {
            return childStepModels.Select(cs => ConvertChildStepToProcedurePro(cs)).ToArray();
        }

        /// <summary>
        /// As for the top-level step, a child with null Values gets an empty Value.
        /// </summary>
        private static ReportChildStep ConvertChildStepToProcedurePro(ChildStepModel childStep)
        {
            // UniqueStepId is left at its default and StepNumber blank. Only the id, title,
            // description, type, values and resource ids come from the child.
            return new ReportChildStep
            {
                StepId = childStep.StepId,
                UniqueStepId = default,
                ValueResourceIds = childStep.ValueResourceIds,
                Values = childStep.Values,
                Value = childStep.Values != null ? string.Join(",", childStep.Values) : "",
                StepTitle = childStep.StepTitle,
                StepDescription = childStep.StepDescription,
                StepType = childStep.StepType,
                StepNumber = ""
            };
        }
    }
}
