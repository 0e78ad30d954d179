/*
 * Adapts an editor input step into a date/time step. It copies the display flags and date bounds
 * from the date/time parameter and builds localized helper text describing whichever bounds are
 * enabled.
 */
using System;
using BrineRa.MaintenancePro.ProcedureEditor.Data;
using InputStepStrings = Cyriro.Mobile.Externals.ProcedureProProxy.ExternalLocalizationStrings.InputStep;
using PpDateTimeParameter = BrineRa.MaintenancePro.ProcedureEditor.Data.DateTimeParameter;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.DateTime
{
    internal class DateTimeInputStep : StepBase, IDateTimeInputStep
    {
        /// <summary>
        /// "d" is the standard short-date format, so the helper text shows dates in the current
        /// culture's short form without times.
        /// </summary>
        private const string ValidationTextDateTimeFormat = "d";

        public bool ShouldDisplayTime { get; }
        public bool ShouldDisplayDate { get; }
        public System.DateTime MinDate { get; }
        public System.DateTime MaxDate { get; }
        public string ValidationHelperText { get; }

        internal DateTimeInputStep(InputStep internalInputStep, HandlebarJobModel currentJobModel, ICollectionDataQuery collectionDataQuery) : base(internalInputStep, currentJobModel, collectionDataQuery)
        {
            // A non-date parameter leaves both flags false, both dates at default(DateTime), which
            // is DateTime.MinValue, and the helper text null.
            if (!(internalInputStep.Parameter is PpDateTimeParameter dateTimeParameter)) return;

            ShouldDisplayTime = dateTimeParameter.DisplayTime;
            ShouldDisplayDate = dateTimeParameter.DisplayDate;
            // Unset bounds fall back to DateTime.MinValue and MaxValue. An enabled bound with no
            // date is therefore shown as that extreme.
            MinDate = dateTimeParameter.MinimumDate ?? System.DateTime.MinValue;
            MaxDate = dateTimeParameter.MaximumDate ?? System.DateTime.MaxValue;

            // The checks run from most to least specific and return early, so only one message is
            // set. With neither bound enabled, the text stays null.
            if (dateTimeParameter.EnableMin && dateTimeParameter.EnableMax)
            {
                ValidationHelperText = string.Format(InputStepStrings.MinimumDateXMaximumDateX, MinDate.ToString(ValidationTextDateTimeFormat), MaxDate.ToString(ValidationTextDateTimeFormat));
                return;
            }
            if (dateTimeParameter.EnableMin)
            {
                ValidationHelperText = string.Format(InputStepStrings.MinimumDate, MinDate.ToString(ValidationTextDateTimeFormat));
                return;
            }
            if (dateTimeParameter.EnableMax)
            {
                ValidationHelperText = string.Format(InputStepStrings.MaximumDate, MaxDate.ToString(ValidationTextDateTimeFormat));
            }
        }
    }
}
