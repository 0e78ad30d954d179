/*
 * String codes naming why a download is paused: waiting for Wi-Fi, a network or a retry.
 */
namespace Cyriro.Mobile.Components.Downloader
{
    public class DownloadPausedStateDetail
    {
        public const string QueuedForWifi = "QUEUED_FOR_WIFI";
        public const string Unknown = "UNKNOWN";
        public const string WaitingForNetwork = "WAITING_FOR_NETWORK";
        public const string WaitingToRetry = "WAITING_TO_RETRY";
    }
}
