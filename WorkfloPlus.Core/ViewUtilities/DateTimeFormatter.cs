using System;
using System.Globalization;

namespace WorkfloPlus.Core.ViewUtilities
{
    /// <summary>
    /// Culture-aware date and time texts. UTC values are shown in the device's time zone, or at the
    /// offset of the supplied "now" when that is not the device's. Dates in the year of "now"
    /// leave the year out, e.g. "5 Mar 14:30" in en-GB, otherwise the short date is used,
    /// e.g. "05/03/2023 14:30".
    /// </summary>
    public class DateTimeFormatter : IDateTimeFormatter
    {
        public string FormatDate(DateTime utcDate, DateTimeOffset currentDate, CultureInfo cultureInfo)
        {
            return PartialDate(ToLocal(utcDate, currentDate), currentDate, cultureInfo);
        }

        public string FormatDate(DateTime utcDate, string format)
        {
            return DateTime.SpecifyKind(utcDate, DateTimeKind.Utc).ToLocalTime().ToString(format, CultureInfo.CurrentCulture);
        }

        public string FormatLocalDate(DateTime localDate, CultureInfo cultureInfo)
        {
            return localDate.ToString("d", cultureInfo);
        }

        public string FormatTime(DateTime time, CultureInfo cultureInfo)
        {
            return time.ToString("t", cultureInfo);
        }

        public string PartialDateShortTime(DateTime utcDate, DateTimeOffset currentDate, CultureInfo cultureInfo)
        {
            var localDate = ToLocal(utcDate, currentDate);
            return $"{PartialDate(localDate, currentDate, cultureInfo)} {localDate.ToString("t", cultureInfo)}";
        }

        internal static DateTime ToLocal(DateTime utcDate, DateTimeOffset currentDate)
        {
            // A "now" in the device's zone (DateTimeOffset.Now) converts through that zone, so
            // dates on the other side of a daylight saving change get their own offset.
            var utc = DateTime.SpecifyKind(utcDate, DateTimeKind.Utc);
            return TimeZoneInfo.Local.GetUtcOffset(currentDate) == currentDate.Offset
                ? TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.Local)
                : DateTime.SpecifyKind(utc.Add(currentDate.Offset), DateTimeKind.Unspecified);
        }

        /// <summary>
        /// The culture's month-day pattern with the month abbreviated in the current year, else
        /// the culture's short date.
        /// </summary>
        internal static string PartialDate(DateTime localDate, DateTimeOffset currentDate, CultureInfo cultureInfo)
        {
            if (localDate.Year != currentDate.Year)
                return localDate.ToString("d", cultureInfo);

            var monthDayPattern = cultureInfo.DateTimeFormat.MonthDayPattern.Replace("MMMM", "MMM");
            return localDate.ToString(monthDayPattern, cultureInfo);
        }
    }
}
