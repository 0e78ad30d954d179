/*
 * Where a resource stands: captured, needing download, present on the device, or not on it.
 */
namespace Cyriro.Mobile.Models.Resource
{
    public enum ResourceStatus
    {
        Captured,
        DownloadRequired,
        AvailableInDevice,
        NotInDevice
    }
}
