/*
 * Fallback view model for a step with no dedicated handling: it only wraps the step in the base
 * class and reports "NotImplementedStep" to analytics.
 */
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class NotImplementedStepViewModel : BaseStepViewModel
    {
        public override string AnalyticsStepName => "NotImplementedStep";

        public NotImplementedStepViewModel(IStepBase notImplementedStep, JobInstanceStepModel jobInstanceStepModel)
            : base(notImplementedStep, jobInstanceStepModel)
        {

        }
    }
}
