/*
 * Builds a single step contract from a step model. It copies the values, resource ids and user id,
 * adds the approval fields only when they are set, and then fills the shared step fields through
 * the base builder.
 */
using System;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
    public class SingleStepBuilder : ISingleStepBuilder
    {
        private readonly IBaseStepBuilder _baseStepBuilder;

        public SingleStepBuilder(IBaseStepBuilder baseStepBuilder)
        {
            _baseStepBuilder = baseStepBuilder;
        }
        public SingleStep BuildSingleStep(JobInstanceStepModel jobInstanceStepModel)
        {
            var singleStep = new SingleStep
            {
                Values = jobInstanceStepModel.Values,
                ValueResourceIds = jobInstanceStepModel.ValueResourceIds,
                UserId = jobInstanceStepModel.UserId
            }; 
            // Both null and Guid.Empty count as no approval, and either leaves ApprovalId unset.
            if (jobInstanceStepModel.ApprovalId != null && jobInstanceStepModel.ApprovalId != Guid.Empty)
            {
                singleStep.ApprovalId = jobInstanceStepModel.ApprovalId.ToString();
            } if (jobInstanceStepModel.ApprovalStatus != null)
            {
                // The status goes into the contract as its string form.
                singleStep.ApprovalStatus = jobInstanceStepModel.ApprovalStatus.ToString();
            }

            _baseStepBuilder.PopulateBaseStepFields(singleStep, jobInstanceStepModel);
            return singleStep;
        }
    }
}
