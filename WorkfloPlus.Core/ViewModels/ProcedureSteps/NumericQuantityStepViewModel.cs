/*
 * A numeric step that differs from the base numeric behaviour only by the
 * "NumericQuantityInputStep" analytics name and the INumericQuantityStepViewModel interface it
 * exposes.
 */
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Numeric;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class NumericQuantityStepViewModel : BaseNumericStepViewModel, INumericQuantityStepViewModel
    {
        public override string AnalyticsStepName => "NumericQuantityInputStep";

        public NumericQuantityStepViewModel(INumericInputStep numericInputStep, JobInstanceStepModel jobInstanceStepModel) : base(numericInputStep, jobInstanceStepModel)
        {
        }
    }
}
