/*
 * Converts a server JobModel into a client JobInstanceModel, and returns the current, completed
 * and cancelled steps through out parameters. The scheduled job and task ids are first taken out
 * of the job's metadata dictionary. The instance is built next. Its JobInstanceId, parsed from
 * ClientJobId, is then passed to every step model built through IJobInstanceStepModelBuilder. The
 * workflow, client job and version ids must be valid Guid strings, because new Guid throws on
 * anything else. Each step's status is then overwritten by category: InProgress for the current
 * step, Complete for completed steps and Abandoned for cancelled steps.
 */
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using System;
using System.Collections.Generic;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.ClientModelBuilders
{
    public class JobInstanceModelBuilder : IJobInstanceModelBuilder
    {
        private readonly IJobInstanceStepModelBuilder _jobInstancestepModelBuilder;
        private readonly IJobStatusBuilder _jobStatusBuilder;

        public JobInstanceModelBuilder(IJobInstanceStepModelBuilder jobInstancestepModelBuilder, IJobStatusBuilder jobStatusBuilder)
        {
            _jobInstancestepModelBuilder = jobInstancestepModelBuilder;
            _jobStatusBuilder = jobStatusBuilder;
        }

        /// <inheritdoc />
        public JobInstanceModel BuildJobInstanceModel(JobModel jobModel, out JobInstanceStepModel currentJobInstanceStepModel,
            out JobInstanceStepModel[] completedJobInstanceStepModels, out JobInstanceStepModel[] cancelledJobInstanceStepModels)
        {
            // Search for any scheduled job and task id's before we build.
            string scheduledJobId = string.Empty;
            string scheduledTaskId = string.Empty;
            // Only the job id key is checked, so the task id key must be present whenever the job
            // id key is, or the indexer below throws KeyNotFoundException. Removing both keys
            // changes the caller's dictionary, so they do not also appear in Metadata. A second
            // call on the same JobModel finds no keys and yields empty ids.
            if (jobModel.Metadata.Metadata.ContainsKey(JobMetadataBuilder.ScheduledJobIdKey))
            {
                scheduledJobId = jobModel.Metadata.Metadata[JobMetadataBuilder.ScheduledJobIdKey];
                jobModel.Metadata.Metadata.Remove(JobMetadataBuilder.ScheduledJobIdKey);

                scheduledTaskId = jobModel.Metadata.Metadata[JobMetadataBuilder.ScheduledTaskIdKey];
                jobModel.Metadata.Metadata.Remove(JobMetadataBuilder.ScheduledTaskIdKey);
            }

            //  If we have scheduled item keys at this point, they need to go into the job instance model.
            var jobInstanceModel = new JobInstanceModel()
            {
                ServerJobInstanceId = jobModel.JobId,
                JobId = new Guid(jobModel.Metadata.WorkflowId),
                JobInstanceId = new Guid(jobModel.Metadata.ClientJobId),
                LastUpdatedDate = jobModel.Metadata.Updated,
                CreatedDate = jobModel.Metadata.Created,
                JobVersionId = new Guid(jobModel.Metadata.WorkflowVersionId),
                Name = jobModel.Metadata.JobTitle,
                Status = _jobStatusBuilder.MapJobStatus(jobModel.Metadata.Status),
                AbandonReason = jobModel.Metadata.AbandonReason,
                ScheduledJobId = scheduledJobId,
                ScheduledTaskId = scheduledTaskId,
                Metadata = jobModel.Metadata.Metadata
            };

            // Null when the job has no current step.
            currentJobInstanceStepModel = CreateCurrentJobInstanceStepModel(jobModel.Metadata.CurrentStep, jobInstanceModel.JobInstanceId);

            // Null, not an empty array, when there are no completed steps; the same holds for
            // cancelled steps.
            completedJobInstanceStepModels = BuildJobInstanceStepModels(jobModel.CompletedSteps, JobInstanceStepStatus.Complete, jobInstanceModel.JobInstanceId);

            cancelledJobInstanceStepModels = BuildJobInstanceStepModels(jobModel.CancelledSteps, JobInstanceStepStatus.Abandoned, jobInstanceModel.JobInstanceId);

            return jobInstanceModel;
        }

        /// <summary>
        /// Whatever status the step builder set is replaced with InProgress here, so a current step
        /// never carries a completed or abandoned state.
        /// </summary>
        private JobInstanceStepModel CreateCurrentJobInstanceStepModel(StepModel stepModel, Guid jobInstanceId)
        {
            JobInstanceStepModel currentJobInstanceStepModel = null;

            if (stepModel != null)
            {
                currentJobInstanceStepModel = _jobInstancestepModelBuilder.BuildJobInstanceStepModel(stepModel, jobInstanceId);

                //The current job steps are defined as in progress too
                currentJobInstanceStepModel.StepStatus = JobInstanceStepStatus.InProgress;
            }

            return currentJobInstanceStepModel;
        }

        /// <summary>
        /// Builds job instances from the given steps
        /// </summary>
        /// <param name="stepModels"></param>
        /// <param name="jobInstanceStepStatus"></param>
        /// <param name="jobInstanceId"></param>
        /// <returns></returns>
        private JobInstanceStepModel[] BuildJobInstanceStepModels(StepModel[] stepModels, JobInstanceStepStatus jobInstanceStepStatus, Guid jobInstanceId)
        {
            var jobInstanceStepModels = new List<JobInstanceStepModel>();

            // A null array and an empty array are handled the same way and both give null.
            if (stepModels != null && stepModels.Length > 0)
            {
                foreach (var stepModel in stepModels)
                {
                    var jobInstanceStepModel = _jobInstancestepModelBuilder.BuildJobInstanceStepModel(stepModel, jobInstanceId);

                    jobInstanceStepModel.StepStatus = jobInstanceStepStatus;

                    jobInstanceStepModels.Add(jobInstanceStepModel);
                }
            }

            // For example, CompletedSteps of length zero returns null, and two steps return an
            // array of two, each with the given status.
            return jobInstanceStepModels.Count <= 0 ? null : jobInstanceStepModels.ToArray();
        }
    }
}
