using System;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Contains information about the idle time of the device and methods related for auto signout
    /// </summary>
    public interface IAutoSignoutService
    {
        /// <summary>
        /// Updates the last time the user interacted with the application by touching the app (basically any kind of touch event is recorded) 
        /// </summary>
        void UpdateLastUserInteractionTimestamp();

        /// <summary>
        /// Returns the how long the device has been idle i.e. not being touched
        /// </summary>
        /// <returns> The amount of time for which the device/application hasent been interacted with </returns>
        TimeSpan GetCurrentInactivityPeriod();
    }
}
