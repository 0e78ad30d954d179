/*
 * Three report download states: not downloaded, downloading and downloaded.
 */
namespace WorkfloPlus.Core.Enumerations
{
    public enum ReportDownloadStatus
    {
        NotDownloaded,
        Downloading,
        Downloaded
    }
}
