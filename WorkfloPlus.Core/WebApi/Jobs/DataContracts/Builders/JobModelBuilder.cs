/*
 * Assembles the full job contract. The metadata comes from the metadata builder, the team name
 * from app state, and the completed and cancelled step lists are each converted through the step
 * model builder. Before converting, each list is checked so that every step has the status of the
 * list it is in. JobId is always sent as null.
 */
using System.Collections.Generic;
using System.Linq;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
    public class JobModelBuilder : IJobModelBuilder
    {
        private readonly IJobMetadataBuilder _jobMetadataBuilder;
        private readonly IStepModelBuilder _stepModelBuilder;
        private readonly IAppState _appState;

        public JobModelBuilder(IJobMetadataBuilder jobMetadataBuilder, IStepModelBuilder stepModelBuilder, IAppState appState)
        {
            _jobMetadataBuilder = jobMetadataBuilder;
            _stepModelBuilder = stepModelBuilder;
            _appState = appState;
        }

        public JobModel BuildJobModel(
            JobInstanceModel jobInstanceModel,
            JobInstanceStepModel currentJobInstanceStepModel,
            JobInstanceStepModel[] completedJobInstanceStepModels,
            JobInstanceStepModel[] cancelledJobInstanceStepModels)
        {
            return new JobModel
            {
                JobId = null,
                Metadata = _jobMetadataBuilder.BuildJobMetadata(
                    jobInstanceModel,
                    currentJobInstanceStepModel),
                Team = _appState.GetTeamName(),
                CompletedSteps = BuildStepModels(completedJobInstanceStepModels, JobInstanceStepStatus.Completed),
                CancelledSteps = BuildStepModels(cancelledJobInstanceStepModels, JobInstanceStepStatus.Cancelled)
            };
        }

        /// <summary>
        /// Returns null, not an empty array, when the input is null or empty. For example, three
        /// completed steps give three StepModels, while an empty array gives null.
        /// </summary>
        private StepModel[] BuildStepModels(JobInstanceStepModel[] jobInstanceStepModels, JobInstanceStepStatus allowedStepStatus)
        {
            var stepModels = new List<StepModel>();
            if (jobInstanceStepModels != null && jobInstanceStepModels.Length != 0)
            {
                // The whole array is checked before any step is built. One step with the wrong
                // status, such as a cancelled step in the completed list, throws and no partial
                // list is returned.
                if (jobInstanceStepModels.Any(x => x.StepStatus != allowedStepStatus))
                {
                    throw new WorkfloPlusException("JobInstanceStepModels contains an unexpected StepStatus");
                }

                foreach (var jobInstanceStepModel in jobInstanceStepModels)
                {
                    var stepModel = _stepModelBuilder.BuildStepModel(jobInstanceStepModel);
                    stepModels.Add(stepModel);
                }
            }
            return stepModels.Count > 0 ? stepModels.ToArray() : null;
        }
    }
}
