/*
 * Reads the system clock and returns the current time either in UTC or in the device's local time
 * zone.
 */
namespace Cyriro.Mobile.Application.Support.DateTimeProvider
{
    using System;

    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime GetCurrentDateTime()
        {
            return DateTime.UtcNow;
        }

        public DateTime GetCurrentLocalDateTime()
        {
            // The result has DateTimeKind.Local.
            return DateTime.Now;
        }
    }
}
