/*
 * Checks the answers given to one input step against that step's settings object. Validate drops
 * blank values and resource ids and applies the required-answer rule when nothing is left. It then
 * picks the checks from the runtime type of step.Parameter. Every failed rule appends a message
 * instead of stopping the checks, so one ValidationResult can report several problems at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data.Validation
{
    /// <summary>
    /// Checks the answers of an input step against its settings: a required answer, text length,
    /// number and date limits, and the selection count and choices.
    /// </summary>
    public static class ValidationUtils
    {
        /// <summary>
        /// culture is used to format messages and to parse numbers and dates; null means the
        /// invariant culture. step is dereferenced, so it must not be null. Answers are trimmed, so
        /// "  5 " is checked as "5".
        /// </summary>
        public static ValidationResult Validate(CultureInfo culture, InputStep step, string[] values, string[] valueResourceIds)
        {
            culture = culture ?? CultureInfo.InvariantCulture;
            var errors = new List<string>();
            var answers = (values ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToArray();
            // Resource ids count toward having an answer but are never checked themselves. A
            // resource id alone therefore satisfies a required step.
            var resources = (valueResourceIds ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

            // An empty checklist is a finished checklist (its "Resolve" path), not a missing answer.
            if (answers.Length == 0 && resources.Length == 0)
            {
                if (!step.IsOptional && step.InputType != InputType.Checklist)
                {
                    errors.Add("A value is required.");
                }
                return new ValidationResult(errors);
            }

            // Only the parameter types listed below are checked. Others, such as media, barcode
            // and checklist, pass once any answer exists, and so does a TextParameter whose
            // LengthCheck is off.
            switch (step.Parameter)
            {
                case TextParameter text when text.LengthCheck:
                    foreach (var answer in answers)
                    {
                        // Words are runs of characters that are not whitespace: "check valve now"
                        // counts as 3 words or 15 characters. Each answer is measured on its own.
                        var length = text.Limit == TextParameter.LimitType.Words
                            ? answer.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length
                            : answer.Length;
                        var unit = text.Limit == TextParameter.LimitType.Words ? "words" : "characters";
                        if (text.MinLength.HasValue && length < text.MinLength.Value)
                            errors.Add(string.Format(culture, "Enter at least {0} {1}.", text.MinLength, unit));
                        if (text.MaxLength.HasValue && length > text.MaxLength.Value)
                            errors.Add(string.Format(culture, "Enter at most {0} {1}.", text.MaxLength, unit));
                    }
                    break;
                case RangeParameter range:
                    foreach (var answer in answers)
                    {
                        // A number that fails with the given culture is tried again with the
                        // invariant culture. An answer that is not a number is reported even when
                        // RangeCheck is off, and the limits are then skipped for that answer.
                        if (!decimal.TryParse(answer, NumberStyles.Number, culture, out var number)
                            && !decimal.TryParse(answer, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                        {
                            errors.Add(string.Format(culture, "'{0}' is not a number.", answer));
                            continue;
                        }
                        if (!range.RangeCheck) continue;
                        if (range.MinValue.HasValue && number < range.MinValue.Value)
                            errors.Add(string.Format(culture, "The value must be at least {0}.", range.MinValue));
                        if (range.MaxValue.HasValue && number > range.MaxValue.Value)
                            errors.Add(string.Format(culture, "The value must be at most {0}.", range.MaxValue));
                    }
                    break;
                case DateTimeParameter dateTime:
                    foreach (var answer in answers)
                    {
                        // The invariant round-trip format is tried first, then the given culture.
                        if (!DateTime.TryParse(answer, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date)
                            && !DateTime.TryParse(answer, culture, DateTimeStyles.None, out date))
                        {
                            errors.Add(string.Format(culture, "'{0}' is not a date.", answer));
                            continue;
                        }
                        // Without a time shown only the day counts.
                        Func<DateTime, DateTime> part = x => dateTime.DisplayTime ? x : x.Date;
                        // For example, with DisplayTime false, an answer of 08:00 passes a minimum
                        // of 09:00 on the same day, because only the days are compared.
                        if (dateTime.EnableMin && dateTime.MinimumDate.HasValue && part(date) < part(dateTime.MinimumDate.Value))
                            errors.Add(string.Format(culture, "The date must not be before {0:d}.", dateTime.MinimumDate.Value));
                        if (dateTime.EnableMax && dateTime.MaximumDate.HasValue && part(date) > part(dateTime.MaximumDate.Value))
                            errors.Add(string.Format(culture, "The date must not be after {0:d}.", dateTime.MaximumDate.Value));
                    }
                    break;
                case MultiChoiceParameter choice:
                    // With MultiSelection off, only a count above one is an error. Otherwise both
                    // bounds apply, so Min 2, Max 3 and four answers gives one "at most" error.
                    if (!choice.MultiSelection && answers.Length > 1)
                        errors.Add("Select only one option.");
                    if (choice.MultiSelection && choice.MinSelection.HasValue && answers.Length < choice.MinSelection.Value)
                        errors.Add(string.Format(culture, "Select at least {0} options.", choice.MinSelection));
                    if (choice.MultiSelection && choice.MaxSelection.HasValue && answers.Length > choice.MaxSelection.Value)
                        errors.Add(string.Format(culture, "Select at most {0} options.", choice.MaxSelection));
                    // Choices of a dynamic list come from its URL, so only a fixed static list is checked.
                    if (choice.FixedMode && string.IsNullOrEmpty(step.DynamicUrl))
                    {
                        // Answers are compared exactly and case-sensitively against the choices.
                        // Each answer that is not a choice gets its own message.
                        errors.AddRange(answers.Where(x => !choice.Choices.Contains(x))
                            .Select(x => string.Format(culture, "'{0}' is not one of the options.", x)));
                    }
                    break;
            }

            return new ValidationResult(errors);
        }
    }
}
