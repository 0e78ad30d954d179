/*
 * Builds the job header sent with a job from the stored job instance. It maps the status through
 * the status builder, stamps the user id taken from app state and adds the scheduled job and task
 * ids to a copy of the instance metadata. When a current step is given, it is converted through
 * the step model builder.
 */
using System.Collections.Generic;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
    public class JobMetadataBuilder : IJobMetadataBuilder
    {
        /// <summary>
        /// These key names are written into the merged metadata.
        /// </summary>
        public static string ScheduledJobIdKey = "ScheduledJobId";
        public static string ScheduledTaskIdKey = "ScheduledTaskId";
        private readonly IJobStatusBuilder _jobStatusBuilder;
        private readonly IStepModelBuilder _stepModelBuilder;
        private readonly IAppState _appState;

        public JobMetadataBuilder(IJobStatusBuilder jobStatusBuilder, IStepModelBuilder stepModelBuilder, IAppState appState)
        {
            _jobStatusBuilder = jobStatusBuilder;
            _stepModelBuilder = stepModelBuilder;
            _appState = appState;
        }

        public JobMetadata BuildJobMetadata(JobInstanceModel jobInstanceModel,
            JobInstanceStepModel currentJobInstanceStepModel)
        {
            // Copying leaves the instance's own Metadata unchanged. A null source throws, and Add
            // throws if the source already holds either scheduled-id key.
            var mergedMetadata = new Dictionary<string, string>(jobInstanceModel.Metadata);
            mergedMetadata.Add(ScheduledJobIdKey, jobInstanceModel.ScheduledJobId);
            mergedMetadata.Add(ScheduledTaskIdKey, jobInstanceModel.ScheduledTaskId);

            var jobMetadata = new JobMetadata
            {
                ClientJobId = jobInstanceModel.JobInstanceId.ToString(),
                WorkflowId = jobInstanceModel.JobId.ToString(),
                WorkflowVersionId = jobInstanceModel.JobVersionId.ToString(),
                JobTitle = jobInstanceModel.Name,
                Status = _jobStatusBuilder.MapJobStatus(jobInstanceModel.Status),
                Created = jobInstanceModel.CreatedDate,
                Updated = jobInstanceModel.LastUpdatedDate,
                UserId = _appState.GetUserId(),
                AbandonReason = jobInstanceModel.AbandonReason,
                Metadata = mergedMetadata
            };
            // Without a current step, CurrentStep is left unset.
            if (currentJobInstanceStepModel != null)
            {
                jobMetadata.CurrentStep = _stepModelBuilder.BuildStepModel(currentJobInstanceStepModel);
            }
            return jobMetadata;
        }
    }
}
