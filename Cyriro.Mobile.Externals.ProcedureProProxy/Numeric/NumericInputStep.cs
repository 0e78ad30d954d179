/*
 * Adapts a numeric input step, reading its range parameter into helper text that states the
 * allowed bounds and into a flag for quantity buttons. When quantity buttons are on, the step's
 * default value becomes "0" instead of nothing.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Numeric
{
    using BrineRa.MaintenancePro.ProcedureEditor.Data;
    using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
    using Cyriro.TextRenderer.Data;
    using Cyriro.TextRenderer.Models;

    using ExternalLocalizationStrings = Cyriro.Mobile.Externals.ProcedureProProxy.ExternalLocalizationStrings;

    internal class NumericInputStep : StepBase, INumericInputStep
    {
        public bool HasQuantityControls { get; }

        public string ValidationHelperText { get; }

        internal NumericInputStep(InputStep inputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(inputStep, currentJobModel, collectionDataQuery)
        {
            // Any other parameter type, including null, leaves HasQuantityControls false and
            // ValidationHelperText null.
            if (inputStep.Parameter is RangeParameter rangeParameter)
            {
                // With RangeCheck off the helper text stays null. With it on but no bound set, the
                // text is an empty string.
                if (rangeParameter.RangeCheck)
                {
                    ValidationHelperText = string.Empty;
                    if (rangeParameter.MinValue.HasValue && rangeParameter.MaxValue.HasValue)
                    {
                        ValidationHelperText += string.Format(ExternalLocalizationStrings.InputStep.MinMaxValue, rangeParameter.MaxValue, rangeParameter.MinValue);
                    }
                    else if (rangeParameter.MinValue.HasValue)
                    {
                        // At most one message is appended, so only a lone minimum reaches this
                        // branch.
                        ValidationHelperText += string.Format(ExternalLocalizationStrings.InputStep.MinValue, rangeParameter.MinValue);
                    }
                    else if (rangeParameter.MaxValue.HasValue)
                    {
                        ValidationHelperText += string.Format(ExternalLocalizationStrings.InputStep.MaxValue, rangeParameter.MaxValue);
                    }
                }
                this.HasQuantityControls = rangeParameter.QuantityButtons;
            }

        }
        /// <summary>
        /// Returns ["0"] when quantity controls are shown, and StepBase's empty array otherwise.
        /// </summary>
        public override string[] GetDefaultValues() 
            => this.HasQuantityControls ? new[] { "0" } : base.GetDefaultValues();
    }
}
