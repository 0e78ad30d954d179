/*
 * Holds a date, or a date and time, as one round-trip ISO string in the step's single value. The
 * date and time pickers each replace only their own part of the stored value and keep the other
 * part. A missing value reads back as the current time, and InitializeStepValueIfNotSet seeds it
 * from the provider's local time. The display text comes from the formatter using the current UI
 * culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.DateTime;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.ViewUtilities;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class DateTimeInputStepViewModel : BaseStepViewModel
    {
        private readonly IDateTimeFormatter _dateTimeFormatter;
        private readonly IDateTimeInputStep _dateTimeInputStep;
        private readonly IDateTimeProvider _dateTimeProvider;

        public bool ShouldDisplayTime => _dateTimeInputStep.ShouldDisplayTime;
        public bool ShouldDisplayDate => _dateTimeInputStep.ShouldDisplayDate;
        public DateTime MinDate => _dateTimeInputStep.MinDate;
        public DateTime MaxDate => _dateTimeInputStep.MaxDate;
        public override string ValidationInfoText => _dateTimeInputStep.ValidationHelperText;
        public override string AnalyticsStepName => "DateTimeInputStep";

        public DateTimeInputStepViewModel(IDateTimeInputStep dateTimeInputStep, IDateTimeFormatter dateTimeFormatter, IDateTimeProvider dateTimeProvider, JobInstanceStepModel jobInstanceStepModel)
            : base(dateTimeInputStep, jobInstanceStepModel)
        {
            this._dateTimeInputStep = dateTimeInputStep;
            this._dateTimeFormatter = dateTimeFormatter;
            this._dateTimeProvider = dateTimeProvider;
        }

        public void InitializeStepValueIfNotSet()
        {
            if (HasValue())
                return;

            var currentDateTime = this._dateTimeProvider.GetCurrentLocalDateTime();
            if (ShouldDisplayTime)
            {
                // Seconds and smaller units are dropped, so a clock reading of 14:35:52 is stored
                // as 14:35:00.
                SetValue(new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, currentDateTime.Hour, currentDateTime.Minute, 0));
            }
            else
            {
                // Date-only steps store midnight of the current local day.
                SetValue(currentDateTime.Date);
            }
        }

        public void SetDateComponent(DateTime selectedDate)
        {
            var dt = selectedDate.Date;

            if (ShouldDisplayTime)
            {
                // Keeps the time already stored, so choosing a new date leaves the chosen hour and
                // minute unchanged.
                var existingValue = GetValue();
                var time = existingValue.TimeOfDay;
                dt = dt.Add(time);
            }

            SetValue(dt);
        }

        public void SetTimeComponent(TimeSpan selectedTime)
        {
            // Date-only steps ignore time changes, so their stored time stays at midnight.
            if (!ShouldDisplayTime)
                return;

            var currentValue = GetValue();
            // The stored date is kept and the picked time replaces the old one; a time of 09:15 on
            // a stored value at 14:35 gives the same day at 09:15.
            var dt = currentValue.Date.Add(selectedTime);

            SetValue(dt);
        }

        public DateTime GetDateComponent() => GetValue().Date;

        public TimeSpan GetTimeComponent() => GetValue().TimeOfDay;

        public string GetDateComponentDisplayText() => this._dateTimeFormatter.FormatLocalDate(GetValue(), Thread.CurrentThread.CurrentUICulture);

        public string GetTimeComponentDisplayText() => this._dateTimeFormatter.FormatTime(GetValue(), Thread.CurrentThread.CurrentUICulture);

        private bool HasValue() => !string.IsNullOrEmpty(this.Values?.FirstOrDefault());

        private DateTime GetValue()
        {
            // With no value this returns the device's current time and not the provider's, so the
            // pickers open on now before anything is stored.
            return !HasValue()
                ? DateTime.Now
                : DateTime.Parse(Values[0], CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        private void SetValue(DateTime dateTime)
        {
            // An Unspecified kind makes the "o" format write no "Z" or offset, so the value parses
            // back to the same wall-clock time.
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);

            TrimAndSetSingularValue(dateTime.ToString("o"));

            // Raised by hand so bindings on Values refresh after the stored string changes.
            this.RaisePropertyChanged("Values");
        }
    }
}
