/*
 * Builds a report step from a step model that has child steps. It copies the user id and loop
 * iteration, then maps each child in order to a ReportChildStep, with the child's ChildStepId
 * becoming its UniqueStepId. It fills the shared step fields through the base builder last.
 */
using System.Collections.Generic;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
    public class ReportStepBuilder : IReportStepBuilder
    {
        private readonly IBaseStepBuilder _baseStepBuilder;

        public ReportStepBuilder(IBaseStepBuilder baseStepBuilder)
        {
            _baseStepBuilder = baseStepBuilder;
        }
        public ReportStep BuildReportStep(JobInstanceStepModel jobInstanceStepModel)
        {
            var reportStep = new ReportStep
            {
                UserId = jobInstanceStepModel.UserId,
                LoopIteration = jobInstanceStepModel.LoopIteration
            };
            var childSteps = new List<ReportChildStep>();
            // ChildStepModels must not be null here. StepModelBuilder only routes a step here when
            // it has at least one child.
            foreach (var childStepModel in jobInstanceStepModel.ChildStepModels)
            {
                childSteps.Add(
                    new ReportChildStep
                    {
                        StepId = childStepModel.StepId,
                        UniqueStepId = childStepModel.ChildStepId,
                        Values = childStepModel.Values,
                        ValueResourceIds = childStepModel.ValueResourceIds,
                        StepDescription = childStepModel.StepDescription,
                        StepTitle = childStepModel.StepTitle,
                        StepType = childStepModel.StepType,
                        Metadata = childStepModel.Metadata,
                    });
            }
            reportStep.Steps = childSteps.ToArray();

            // The shared fields are filled after Steps is set, so they come from the parent step
            // model.
            _baseStepBuilder.PopulateBaseStepFields(reportStep, jobInstanceStepModel);
            return reportStep;
        }
    }
}
