using Cyriro.Mobile.Models.Approval;
using Cyriro.Mobile.Models.Steps;
using System;
using System.Collections.Generic;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.ClientModelBuilders
{
    /// <summary>
    /// Maps one server StepModel into a local JobInstanceStepModel, shaped by whether it is a
    /// single step or a report step.
    /// </summary>
    public class JobInstanceStepModelBuilder : IJobInstanceStepModelBuilder
    {
        private readonly IBaseStepBuilder _baseStepBuilder;

        public JobInstanceStepModelBuilder(IBaseStepBuilder baseStepBuilder)
        {
            _baseStepBuilder = baseStepBuilder;
        }

        /// <inheritdoc />
        public JobInstanceStepModel BuildJobInstanceStepModel(StepModel stepModel, Guid jobInstanceId)
        {
            var jobInstanceStep = new JobInstanceStepModel
            {
                JobInstanceId = jobInstanceId
            };

            // SingleStep takes precedence. If neither is set, only JobInstanceId is filled.
            if (stepModel.SingleStep != null)
            {
                PopulateJobInstanceStepFromSingleStep(jobInstanceStep, stepModel.SingleStep);
            }
            else if (stepModel.ReportStep != null)
            {
                PopulateJobInstanceStepFromReportStep(jobInstanceStep, stepModel.ReportStep);
            }

            return jobInstanceStep;
        }

        /// <summary>
        /// Populates the details of a JobInstanceStepModel from a given SingleStep
        /// </summary>
        /// <param name="jobInstanceStep"></param>
        /// <param name="singleStep"></param>
        private void PopulateJobInstanceStepFromSingleStep(JobInstanceStepModel jobInstanceStep, SingleStep singleStep)
        {
            jobInstanceStep.ValueResourceIds = singleStep.ValueResourceIds;
            jobInstanceStep.Values = singleStep.Values;
            jobInstanceStep.UserId = singleStep.UserId;
            jobInstanceStep.UserName = singleStep.UserName;
            // It is acceptable for ApprovalId to fail on TryParse since the variable expects a nullable Guid, and this
            // will not match the step if ApprovalId is a missing or malformed Guid
            Guid approvalGuid;
            if (!string.IsNullOrEmpty(singleStep.ApprovalId) && Guid.TryParse(singleStep.ApprovalId, out approvalGuid))
            {
                // ApprovalId keeps its default when the string is missing or not a Guid.
                jobInstanceStep.ApprovalId = approvalGuid;
            }

            ApprovalStatus approvalStatus;
            // Enum.TryParse here is case-sensitive, and it also accepts numeric strings even when
            // they match no defined member.
            if (!string.IsNullOrEmpty(singleStep.ApprovalStatus) && Enum.TryParse(singleStep.ApprovalStatus, out approvalStatus))
            {
                jobInstanceStep.ApprovalStatus = approvalStatus;
            }

            _baseStepBuilder.PopulateFieldsFromBaseStep(jobInstanceStep, singleStep);
        }

        /// <summary>
        /// Populates the details of a JobInstanceStepModel from a given ReportStep
        /// </summary>
        /// <param name="jobInstanceStep"></param>
        /// <param name="reportStep"></param>
        private void PopulateJobInstanceStepFromReportStep(JobInstanceStepModel jobInstanceStep, ReportStep reportStep)
        {
            jobInstanceStep.UserId = reportStep.UserId;
            jobInstanceStep.UserName = reportStep.UserName;
            jobInstanceStep.ChildStepModels = new List<ChildStepModel>();

            // Base fields are filled before the children are built. Each child copies
            // JobInstanceStepId, Updated, Created and Metadata from this step, so it takes
            // whatever the base builder set rather than unset values.
            _baseStepBuilder.PopulateFieldsFromBaseStep(jobInstanceStep, reportStep);

            // An empty Steps array yields an empty child list, not null.
            foreach (var step in reportStep.Steps)
            {
                jobInstanceStep.ChildStepModels.Add(GenerateChildStepModelFromReportChildStep(step, jobInstanceStep));
            }
        }

        /// <summary>
        /// Creates a ChildStepModel from a given ReportChildStep and JobInstanceStepModel.
        /// This used to map a report step steps into childs steps to utilise the existing local storage functionality 
        /// </summary>
        /// <param name="reportChildStep"></param>
        /// <param name="jobInstanceStep"></param>
        /// <returns></returns>
        private ChildStepModel GenerateChildStepModelFromReportChildStep(ReportChildStep reportChildStep, JobInstanceStepModel jobInstanceStep)
        {
            // Timestamps and Metadata come from the parent step. ReportChildStep.Metadata and
            // StepNumber are not copied.
            return new ChildStepModel()
            {
                JobInstanceId = jobInstanceStep.JobInstanceId,
                JobInstanceStepId = jobInstanceStep.JobInstanceStepId,
                ChildStepId = reportChildStep.UniqueStepId,
                Values = reportChildStep.Values,
                ValueResourceIds = reportChildStep.ValueResourceIds,
                StepDescription = reportChildStep.StepDescription,
                StepId = reportChildStep.StepId,
                StepTitle = reportChildStep.StepTitle,
                StepType = reportChildStep.StepType,
                Updated = jobInstanceStep.Updated,
                Created = jobInstanceStep.Created,
                Metadata = jobInstanceStep.Metadata
            };
        }
    }
}
