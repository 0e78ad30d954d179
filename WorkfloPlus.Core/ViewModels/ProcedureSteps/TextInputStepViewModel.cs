/*
 * A text input step whose hint and validation helper text pass straight through from the step
 * definition, the latter overriding the base ValidationInfoText.
 */
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.TextInput;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class TextInputStepViewModel : BaseStepViewModel
    {
        /// <summary>
        /// Kept so the hint and validation text are read from the step on each access.
        /// </summary>
        private readonly ITextInputStep _textInputStep;

        public string HintText => _textInputStep.HintText;

        public override string AnalyticsStepName => "TextInputStep";

        public override string ValidationInfoText => _textInputStep.ValidationHelperText;

        public TextInputStepViewModel(ITextInputStep textInputStep, JobInstanceStepModel jobInstanceStepModel)
            : base(textInputStep, jobInstanceStepModel)
        {
            _textInputStep = textInputStep;
        }
    }
}
