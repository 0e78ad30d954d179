/*
 * Adapts a text input step, exposing the editor's hint text and, when length checking is on,
 * helper text that states the allowed minimum and maximum number of characters.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.TextInput
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
    using Cyriro.TextRenderer;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    using ExternalLocalizationStrings = Cyriro.Mobile.Externals.ProcedureProProxy.ExternalLocalizationStrings;

    internal class TextInputStep : StepBase, ITextInputStep
    {
        /// <summary>
        /// Kept so that HintText reads InputTypeHint from the editor step each time, rather than
        /// copying it at construction.
        /// </summary>
        internal readonly InputStep _inputStep;

        public string HintText => _inputStep.InputTypeHint;

        public string ValidationHelperText { get; }

        internal TextInputStep(
            InputStep inputStep, 
            HandlebarJobModel currentJobModel,
            ICollectionDataQuery collectionDataQuery)
            : base(inputStep, currentJobModel, collectionDataQuery)
        {
            _inputStep = inputStep;

            // Any other parameter, or LengthCheck turned off, leaves ValidationHelperText null.
            // With LengthCheck on but neither length set, it is an empty string.
            if (_inputStep.Parameter is TextParameter parameter 
                && parameter.LengthCheck)
            {
                ValidationHelperText = string.Empty;
                // Only one message is appended. When both bounds are set, the combined text is
                // used, so a minimum of 3 and a maximum of 10 fill its two placeholders with 3 and
                // 10; otherwise the message for whichever single bound exists is used.
                if (parameter.MinLength.HasValue && parameter.MaxLength.HasValue)
                {
                    ValidationHelperText +=
                        string.Format(ExternalLocalizationStrings.InputStep.MinimumOfXMaximumOfXCharacters, parameter.MinLength, parameter.MaxLength);
                }
                else if (parameter.MinLength.HasValue)
                {
                    ValidationHelperText +=
                        string.Format(ExternalLocalizationStrings.InputStep.MinimumOfXCharacters, parameter.MinLength);
                }
                else if (parameter.MaxLength.HasValue)
                {
                    ValidationHelperText +=
                        string.Format(ExternalLocalizationStrings.InputStep.MaximumOfXCharacters, parameter.MaxLength);
                }
            }
        }
    }
}
