using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Download;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Download ids are long values keyed to the platform downloader.
    /// </summary>
    public interface IDownloadTaskRepository
    {
		void Delete(long downloadId);

        Task DeleteAsync(long downloadId);

        /// <summary>
        /// Stores the <see cref="DownloadTaskModel"/>.
        /// </summary>
        /// <param name="downloadTaskModel">Download task model.</param>
        Task InsertAsync(DownloadTaskModel downloadTaskModel);

		Task<IList<DownloadTaskModel>> GetAllDownloadsAsync();

		DownloadTaskModel GetDownloadByDownloadId(long downloadId);

		Task<DownloadTaskModel> GetDownloadByDownloadIdAsync(long downloadId);

		/// <summary>
		/// Returns every download recorded for a job version; may be empty.
		/// </summary>
		Task<IList<DownloadTaskModel>> GetDownloadTaskByVersionIdAsync(Guid jobId, Guid versionId);

		Task<IList<DownloadTaskModel>> GetDownloadTaskByCollectionIdAsync(string collectionId);

        /// <summary>
		/// DO NOT USE THIS METHOD, ITS A WORK AROUND BESPOKE FOR A SPECIFIC INSTALLER
		/// </summary>
		void UpdatePlatformDownloadId(long originalId, long newId);
    }
}
