using System;
using System.Globalization;

namespace WorkfloPlus.Core.ViewUtilities
{
    /// <summary>
    /// A range within one day shows the date once, e.g. "5 Mar 09:00 - 17:00"; otherwise both
    /// ends get date and time, e.g. "5 Mar 09:00 - 7 Mar 17:00". Dates follow DateTimeFormatter
    /// (year left out in the year of "now") and are shown in the offset of "now".
    /// </summary>
    public class DateTimeRangeFormatter : IDateTimeRangeFormatter
    {
        public string FormatDateRange(DateTime utcFromDate, DateTime utcToDate, DateTimeOffset currentDate, CultureInfo cultureInfo)
        {
            var from = DateTimeFormatter.ToLocal(utcFromDate, currentDate);
            var to = DateTimeFormatter.ToLocal(utcToDate, currentDate);
            var fromText = $"{DateTimeFormatter.PartialDate(from, currentDate, cultureInfo)} {from.ToString("t", cultureInfo)}";

            if (from.Date == to.Date)
                return $"{fromText} - {to.ToString("t", cultureInfo)}";

            return $"{fromText} - {DateTimeFormatter.PartialDate(to, currentDate, cultureInfo)} {to.ToString("t", cultureInfo)}";
        }
    }
}
