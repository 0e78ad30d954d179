/*
 * Checks how a UTC range is shown in en-GB in the offset of the given now. It shows one date when
 * both ends fall on the same local day and two when they don't. It shows a numeric date with the
 * year when the year is not now's.
 */
using System;
using System.Globalization;
using WorkfloPlus.Core.ViewUtilities;
using Xunit;

namespace WorkfloPlus.Tests.Core
{
    public class DateTimeRangeFormatterTests
    {
        [Theory]
        [InlineData("2024-03-05T03:15Z", "2024-03-05T11:15Z", "2024-06-01", "5 Mar 09:00 - 17:00")]
        [InlineData("2024-03-05T03:15Z", "2024-03-07T11:15Z", "2024-06-01", "5 Mar 09:00 - 7 Mar 17:00")]
        [InlineData("2024-03-05T17:00Z", "2024-03-05T19:00Z", "2024-06-01", "5 Mar 22:45 - 6 Mar 00:45")]
        [InlineData("2024-03-05T03:15Z", "2024-03-05T11:15Z", "2025-01-10", "05/03/2024 09:00 - 17:00")]
        public void A_range_shows_the_date_once_within_a_day_in_the_offset_of_now_and_the_year_only_outside_this_one(
            string from, string to, string today, string expected)
        {
            DateTime Utc(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            // Now is noon at +05:45, so 03:15Z shows as 09:00 and 17:00Z as 22:45, while 19:00Z
            // crosses to 00:45 on 6 Mar.
            var now = new DateTimeOffset(DateTime.Parse(today, CultureInfo.InvariantCulture).AddHours(12), TimeSpan.FromMinutes(345));

            Assert.Equal(expected, new DateTimeRangeFormatter().FormatDateRange(Utc(from), Utc(to), now, new CultureInfo("en-GB")));
        }
    }
}
