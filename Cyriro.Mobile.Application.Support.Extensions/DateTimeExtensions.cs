/*
 * Converts a DateTime into whole milliseconds since the Unix epoch in UTC.
 */
using System;

namespace Cyriro.Mobile.Application.Support.Extensions
{
    public static class DateTimeExtensions
    {
        public static long MillisecondsSinceEpoch(this DateTime dateTime)
        {
            // ToUniversalTime treats an Unspecified kind as local time, and the cast truncates
            // toward zero, so 1.9 ms becomes 1.
            return (long)dateTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
