/*
 * Contract for queueing downloads, removing them by id or all at once, and reading their states by
 * id.
 */
namespace Cyriro.Mobile.Components.Downloader
{
    using System.Collections.Generic;

    public interface IDownloaderComponent
    {
        long QueueDownload(string url, string destinationPath = "");
        bool RemoveDownloadsById(params long[] downloadIds);
        void RemoveAllDownloadsFromQueue();
        IEnumerable<DownloadResult> GetDownloadStateById(params long[] downloadIds);
    }
}
