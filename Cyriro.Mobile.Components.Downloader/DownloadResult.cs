/*
 * Holds a snapshot of one download's id, progress, paths, status and error text, with a derived
 * percentage.
 */
namespace Cyriro.Mobile.Components.Downloader
{
    public class DownloadResult
    {
        public long Id { get; set; }
        public long BytesDownloaded { get; set; }
        public long TotalFileSizeBytes { get; set; }

        /// <summary>
        /// Multiplies before dividing so integer division keeps precision, and yields 0 unless both
        /// counts are positive; 512 of 2048 bytes gives 25.
        /// </summary>
        public int PercentDownloaded =>
            BytesDownloaded > 0 && TotalFileSizeBytes > 0 ?
            (int) (BytesDownloaded * 100L / TotalFileSizeBytes) : 0;

        public string DestinationFilePath { get; set; }
        public string DestinationUrl { get; set; }
        public DownloadResultStatus Status { get; set; }
        public string ErrorDescription { get; set; }
    }

    public enum DownloadResultStatus
    {
        Successful,
        Failed,
        Pending,
        Paused,
        Running
    }
}
