/*
 * Settings objects for input steps, one class for each kind of answer. Procedure.ReadInputStep
 * fills them from a step's Parameter element, and ValidationUtils.Validate reads them to check the
 * answers given.
 */
using System;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// Settings of an input step; the class follows the step's InputType.
    /// </summary>
    public abstract class InputParameter
    {
    }

    public class TextParameter : InputParameter
    {
        public enum LimitType
        {
            Characters,
            Words
        }

        /// <summary>
        /// MinLength and MaxLength are checked only when LengthCheck is true. Limit decides whether
        /// they count characters or whitespace-separated words.
        /// </summary>
        public bool LengthCheck { get; set; }
        public LimitType Limit { get; set; }
        public int? MinLength { get; set; }
        public int? MaxLength { get; set; }
    }

    public abstract class NumericParameter : InputParameter
    {
    }

    public class RangeParameter : NumericParameter
    {
        /// <summary>
        /// MinValue and MaxValue are checked only when RangeCheck is true. An answer that is not a
        /// number is rejected either way.
        /// </summary>
        public bool RangeCheck { get; set; }
        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }
        public bool QuantityButtons { get; set; }
    }

    public class DateTimeParameter : InputParameter
    {
        public bool DisplayDate { get; set; }
        public bool DisplayTime { get; set; }
        /// <summary>
        /// EnableMin and EnableMax switch the date limits on. When DisplayTime is false, only the
        /// day part of each date is compared.
        /// </summary>
        public bool EnableMin { get; set; }
        public bool EnableMax { get; set; }
        public DateTime? MinimumDate { get; set; }
        public DateTime? MaximumDate { get; set; }
    }

    public abstract class SelectionParameter : InputParameter
    {
        /// <summary>
        /// Starts as an empty array, so a step with no choices never holds null.
        /// </summary>
        public string[] Choices { get; set; } = new string[0];
    }

    public class MultiChoiceParameter : SelectionParameter
    {
        /// <summary>
        /// FixedMode rejects answers outside Choices unless the step has a DynamicUrl. MinSelection
        /// and MaxSelection apply only when MultiSelection is true.
        /// </summary>
        public bool FixedMode { get; set; }
        public bool MultiSelection { get; set; }
        public int? MinSelection { get; set; }
        public int? MaxSelection { get; set; }
    }

    public class ChecklistParameter : SelectionParameter
    {
    }

    public class BarcodeParameter : InputParameter
    {
        public string LinkedStep { get; set; }
    }

    public class AnnotationParameter : InputParameter
    {
        public string AssetName { get; set; }
    }

    /// <summary>
    /// Photo, video, audio, file and signature steps: nothing to set.
    /// </summary>
    public class MediaParameter : InputParameter
    {
    }
}
