/*
 * The availability states of a job version, from not available through downloading to available.
 */
namespace Cyriro.Mobile.Models.Job
{
    public enum JobVersionStatus
    {
        NotAvailable,
        NotDownloaded,
        Downloading,
        Available
    }
}
