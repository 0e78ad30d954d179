/*
 * Queues job and collection downloads, each queue call returning a long, and lets callers cancel
 * or check downloads for a job version or a collection.
 */
using Cyriro.Mobile.Models.Download;
using System;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;

namespace WorkfloPlus.Core.Services
{
    public interface IDownloadService
    {
        Task<long> QueueDownloadAsync(DownloadTaskType downloadTaskType, Guid jobId, Guid versionId, CancellationToken cancellationToken);

        Task<long> QueueCollectionDownloadAsync(CollectionModel collectionModel, CancellationToken cancellationToken);

        /// <summary>
        /// The token has a default, so callers may cancel downloads without supplying one.
        /// </summary>
        Task<bool> CancelJobDownloadsAsync(Guid jobId, Guid jobVersionId, CancellationToken cancellationToken = default);

        Task<bool> IsDownloadingAsync(Guid jobId, Guid jobVersionId);

        Task<bool> IsCollectionDownloadingAsync(string collectionId);
    }
}
