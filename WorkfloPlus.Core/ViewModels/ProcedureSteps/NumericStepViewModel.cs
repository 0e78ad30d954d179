/*
 * A plain numeric input step that takes all its behaviour from BaseNumericStepViewModel and sets
 * only the analytics name "NumericInputStep".
 */
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Numeric;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class NumericStepViewModel : BaseNumericStepViewModel
    {
        public override string AnalyticsStepName => "NumericInputStep";

        public NumericStepViewModel(INumericInputStep numericInputStep, JobInstanceStepModel jobInstanceStepModel) : base(numericInputStep, jobInstanceStepModel)
        {
        }
    }
}
