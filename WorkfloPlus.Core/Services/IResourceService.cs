/*
 * Works with resources by Guid, checking file availability, paths, records and deletion, and saves
 * a stream under a file name.
 */
using Cyriro.Mobile.Models.Resource;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Services
{
    public interface IResourceService
    {
        string GetResourcesFolderPath();

        bool IsResourceFileAvailable(Guid resourceId);

        Task<bool> CreateOrUpdateResourceAsync(ResourceModel resourceModel);

        Task<ResourceModel> GetResourceIfExistsAsync(Guid resourceId);

        /// <summary>
        /// Saving takes a file name rather than a resource id and reports success as a bool.
        /// </summary>
        Task<bool> SaveResourceStreamAsync(string filename, System.IO.Stream stream, CancellationToken cancellationToken);

        string GetResourcePathIfExists(Guid resourceId);

        void DeleteResourceIfExists(Guid resourceId);
    }
}
