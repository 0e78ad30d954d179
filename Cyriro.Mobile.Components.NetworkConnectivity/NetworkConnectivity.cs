/*
 * Wraps the static Xamarin.Essentials network-access check behind an interface so callers can
 * substitute it.
 */
using Xamarin.Essentials;
namespace Cyriro.Mobile.Components.NetworkConnectivity
{
    public class NetworkConnectivity : INetworkConnectivity
    {
        public NetworkAccess GetNetworkAccessState()
        {
            // Read fresh on every call; no value is cached here.
            return Connectivity.NetworkAccess;
        }
    }

    public interface INetworkConnectivity
    {
        NetworkAccess GetNetworkAccessState();
    }
}
