/*
 * Tracks the device's location on Android. StartLocationUpdates checks for fine or coarse location
 * permission, seeds Location from each enabled provider's last known fix, and registers this
 * object as listener on the main looper. StopLocationUpdates unregisters it. _gate and _updating
 * make repeated start or stop calls return early. OnLocationChanged drops fixes older than the
 * newest one kept and converts Android's millisecond time to UTC.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using Cyriro.Mobile.Application.Support.Logging;

namespace Cyriro.Mobile.Components.LocationProvider.Droid
{
    /// <summary>
    /// Listens to every enabled location provider while started; Location is the latest fix
    /// (seeded from the last known one), or null until there is one.
    /// </summary>
    public class DroidLocationProvider : Java.Lang.Object, ILocationProvider, ILocationListener
    {
        /// <summary>
        /// These are passed to RequestLocationUpdates as the minimum time in milliseconds and the
        /// minimum distance in metres between updates.
        /// </summary>
        private const long MinUpdateTimeMs = 10000;
        private const float MinUpdateDistanceMetres = 10;

        private readonly Context _context;
        private readonly ILogger _logger;
        private readonly object _gate = new object();
        private LocationManager _locationManager;
        private bool _updating;
        /// <summary>
        /// Unix time in milliseconds of the newest fix kept. It starts at 0, so the first fix with
        /// a non-negative time is always accepted.
        /// </summary>
        private long _fixTime;

        public DroidLocationProvider(Context context, ILogger logger)
        {
            _context = context;
            _logger = logger;
        }

        public Location Location { get; private set; }

        public void StartLocationUpdates()
        {
            lock (_gate)
            {
                // A second start while updates are running returns early, so the listener is never
                // registered twice.
                if (_updating)
                {
                    return;
                }

                // Either permission is enough. With neither, the method logs and returns without
                // setting _updating, so a later call will try again.
                if (ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted &&
                    ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
                {
                    _logger.Warn("Location permission not granted; no location updates");
                    return;
                }

                // The manager is fetched once and reused on later starts.
                _locationManager ??= (LocationManager)_context.GetSystemService(Context.LocationService);
                // Only providers enabled at this moment are registered. A provider enabled later
                // is only logged and gets no listener until the next start.
                foreach (var provider in _locationManager.GetProviders(true))
                {
                    var lastKnown = _locationManager.GetLastKnownLocation(provider);
                    if (lastKnown != null)
                    {
                        // Seeding goes through OnLocationChanged, so the same newest-time rule
                        // picks among the providers' last known fixes.
                        OnLocationChanged(lastKnown);
                    }

                    // Updates arrive on the main looper, so this may be called from any thread.
                    _locationManager.RequestLocationUpdates(provider, MinUpdateTimeMs, MinUpdateDistanceMetres, this, Looper.MainLooper);
                }

                _updating = true;
                _logger.Debug("Location updates started");
            }
        }

        public void StopLocationUpdates()
        {
            lock (_gate)
            {
                // Returns early if updates were never started. _updating is set only after
                // _locationManager is assigned, so this also keeps a null manager from being used.
                if (!_updating)
                {
                    return;
                }

                _locationManager.RemoveUpdates(this);
                _updating = false;
                _logger.Debug("Location updates stopped");
            }
        }

        /// <summary>
        /// Keeps the newest fix, whichever provider it comes from.
        /// </summary>
        public void OnLocationChanged(Android.Locations.Location location)
        {
            // A fix with the same time replaces the current one. For example, a fix at time 5000
            // followed by one at 4000 keeps the 5000 fix.
            if (location == null || location.Time < _fixTime)
            {
                return;
            }

            _fixTime = location.Time;
            // Location is the app's own model, built from latitude, longitude and the fix time as
            // a UTC DateTime.
            Location = new Location(location.Latitude, location.Longitude, DateTimeOffset.FromUnixTimeMilliseconds(location.Time).UtcDateTime);
        }

        public void OnProviderDisabled(string provider) => _logger.Debug($"Location provider {provider} disabled");

        public void OnProviderEnabled(string provider) => _logger.Debug($"Location provider {provider} enabled");

        /// <summary>
        /// Status changes are ignored.
        /// </summary>
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras) { }
    }
}
