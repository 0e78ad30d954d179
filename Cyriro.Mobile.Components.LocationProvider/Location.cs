/*
 * Read-only position record holding latitude, longitude and a timestamp, all set once by the
 * constructor.
 */
using System;

namespace Cyriro.Mobile.Components.LocationProvider
{
    public class Location
    {
        public double Latitude { get; }
        public double Longitude { get; }
        public DateTime Timestamp { get; }
        /// <summary>
        /// Stores the arguments as given, with no range check or time-zone conversion.
        /// </summary>
        public Location(double latitude, double longitude, DateTime timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }
    }
}
