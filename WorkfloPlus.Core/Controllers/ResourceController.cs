/*
 * A thin layer over the resource service for locating, saving and deleting resource files. Save
 * paths are built under the folder the service reports.
 */
using Cyriro.Mobile.Application.Support.Error.Exception;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    public class ResourceController : IResourceController
    {
        private readonly IResourceService _resourceService;

        public ResourceController(IResourceService resourceService)
        {
            _resourceService = resourceService;
        }

        public string GetResourcesFolderPath()
        {
            return _resourceService.GetResourcesFolderPath();
        }

        public Task<bool> SaveResourceStreamAsync(string filename, Stream stream, CancellationToken cancellationToken)
        {
            // Path.Combine returns filename unchanged when it is rooted, so an absolute filename
            // bypasses the resources folder.
            string resourcePath = Path.Combine(GetResourcesFolderPath(), filename);
            return _resourceService.SaveResourceStreamAsync(resourcePath, stream, cancellationToken);
        }

        public string GetResourcePathIfExists(Guid resourceId)
        {
            // The id is checked through Throw.IfNullOrEmptyGuid before the lookup, but
            // DeleteResourceIfExists makes no such check.
            Throw.IfNullOrEmptyGuid(resourceId, nameof(resourceId));
            return _resourceService.GetResourcePathIfExists(resourceId);
        }

        [ExcludeFromCodeCoverage]
        public void DeleteResourceIfExists(Guid resourceId)
        {
            _resourceService.DeleteResourceIfExists(resourceId);
        }
    }
}
