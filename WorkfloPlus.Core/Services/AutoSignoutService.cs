using System;
using Cyriro.Mobile.Application.Support.DateTimeProvider;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Keeps the time of the last user interaction; the idle period is measured from it.
    /// </summary>
    public class AutoSignoutService : IAutoSignoutService
    {
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly object _lockObj = new object();
        private DateTime _lastUserInteraction;

        public AutoSignoutService(IDateTimeProvider dateTimeProvider)
        {
            _dateTimeProvider = dateTimeProvider;
            // Counting starts when the service is created, so a fresh start is not idle.
            _lastUserInteraction = _dateTimeProvider.GetCurrentDateTime();
        }

        public void UpdateLastUserInteractionTimestamp()
        {
            lock (_lockObj)
            {
                _lastUserInteraction = _dateTimeProvider.GetCurrentDateTime();
            }
        }

        public TimeSpan GetCurrentInactivityPeriod()
        {
            lock (_lockObj)
            {
                var period = _dateTimeProvider.GetCurrentDateTime() - _lastUserInteraction;
                return period < TimeSpan.Zero ? TimeSpan.Zero : period;
            }
        }
    }
}
