/*
 * Turns one step model into a StepModel holding either a ReportStep or a SingleStep, never both.
 */
using System.Linq;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
    public class StepModelBuilder : IStepModelBuilder
    {
        private readonly ISingleStepBuilder _singleStepBuilder;
        private readonly IReportStepBuilder _reportStepBuilder;

        public StepModelBuilder(ISingleStepBuilder singleStepBuilder, IReportStepBuilder reportStepBuilder)
        {
            _singleStepBuilder = singleStepBuilder;
            _reportStepBuilder = reportStepBuilder;
        }
        public StepModel BuildStepModel(JobInstanceStepModel jobInstanceStepModel)
        {
            var stepModel = new StepModel();
            // A null or empty ChildStepModels makes it a single step. One or more children make it
            // a report step.
            if (jobInstanceStepModel.ChildStepModels?.Any() == true)
            {
                stepModel.ReportStep = _reportStepBuilder.BuildReportStep(jobInstanceStepModel);
            }
            else
            {
                stepModel.SingleStep = _singleStepBuilder.BuildSingleStep(jobInstanceStepModel);
            }
            return stepModel;
        }
    }
}
