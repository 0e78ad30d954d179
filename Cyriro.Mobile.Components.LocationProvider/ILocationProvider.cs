/*
 * Contract for a position source that callers start and stop, exposing the current Location.
 */
namespace Cyriro.Mobile.Components.LocationProvider
{
    public interface ILocationProvider
    {
        Location Location { get; }
        void StartLocationUpdates();
        void StopLocationUpdates();
    }
}
