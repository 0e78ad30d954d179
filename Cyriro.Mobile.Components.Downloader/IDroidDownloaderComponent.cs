/*
 * Extends the download contract with queries for finished downloads and for every download.
 */
namespace Cyriro.Mobile.Components.Downloader 
{
    using System.Collections.Generic;

    public interface IDroidDownloaderComponent : IDownloaderComponent
    {
        IEnumerable<DownloadResult> GetFinishedDownloads();
        IEnumerable<DownloadResult> GetAllDownloads();
    }
}
