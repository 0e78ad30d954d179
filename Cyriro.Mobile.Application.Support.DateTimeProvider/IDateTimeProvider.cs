/*
 * Lets callers get the current UTC or local time without reading DateTime directly.
 */
namespace Cyriro.Mobile.Application.Support.DateTimeProvider
{
    using System;

    public interface IDateTimeProvider
    {
        DateTime GetCurrentDateTime();
        DateTime GetCurrentLocalDateTime();
    }
}
