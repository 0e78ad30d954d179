/*
 * Adapts a multiple-choice input step by copying its choices, its custom-value permission and its
 * selection bounds, and it builds helper text for multi-select steps. Any other parameter type
 * leaves every member at its default, with Items null and AllowCustomValue false.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Selection
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    using ExternalLocalizationStrings = Cyriro.Mobile.Externals.ProcedureProProxy.ExternalLocalizationStrings;

    internal class SelectionInputStep : StepBase, ISelectionInputStep
    {
        public string[] Items { get; }

        public bool AllowCustomValue { get; }

        public int? MinRequiredSelections { get; }

        public int? SelectionLimit { get; }

        public string ValidationHelperText { get; }

        internal SelectionInputStep(
            InputStep internalInputStep, 
            HandlebarJobModel currentJobModel, 
            ICollectionDataQuery collectionDataQuery
            ) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
            if (internalInputStep.Parameter is MultiChoiceParameter choiceParameter)
            {
                this.Items = choiceParameter.Choices;
                this.AllowCustomValue = !choiceParameter.FixedMode;
                this.MinRequiredSelections = choiceParameter.MinSelection;
                this.SelectionLimit = choiceParameter.MaxSelection;
                // Single-select steps keep ValidationHelperText null. string.Format writes a null
                // bound as an empty string, so a minimum of 1 with no maximum fills the second
                // placeholder with nothing.
                if (choiceParameter.MultiSelection)
                {
                    this.ValidationHelperText =
                        string.Format(ExternalLocalizationStrings.InputStep.SelectBetweenXandXOptions, this.MinRequiredSelections, this.SelectionLimit);
                }
            }
        }
    }
}
