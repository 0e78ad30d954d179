using System;
using System.IO;
using System.Linq;
using Cyriro.Mobile.Components.StorageProvider;

namespace WorkfloPlus.Core.Services.Support
{
    /// <summary>
    /// Resource files sit in one folder in external storage, named "&lt;id&gt;.&lt;ext&gt;"; a
    /// thumbnail "&lt;id&gt;_thumb.&lt;ext&gt;" beside it is never taken for the resource.
    /// </summary>
    public class ResourceLocator : IResourceLocator
    {
        public const string ResourcesFolderName = "Resources";

        private readonly IStorageProvider<Stream> _storageProvider;

        public ResourceLocator(IStorageProvider<Stream> storageProvider)
        {
            _storageProvider = storageProvider;
        }

        /// <summary>
        /// Creates the folder when it does not exist yet.
        /// </summary>
        public string GetResourcesFolderPath()
        {
            var folderPath = _storageProvider.GetPath(true, ResourcesFolderName);
            if (!_storageProvider.CheckFolderExists(folderPath))
            {
                _storageProvider.CreateFolder(folderPath);
            }

            return folderPath;
        }

        public bool IsResourceFileAvailable(Guid resourceId)
        {
            return GetResourceFilePath(resourceId) != null;
        }

        /// <summary>
        /// Returns null when the folder holds no file for the id.
        /// </summary>
        public string GetResourceFilePath(Guid resourceId)
        {
            var folderPath = GetResourcesFolderPath();
            var id = resourceId.ToString();

            // The pattern also matches the thumbnail, so the name without extension must be the id.
            return _storageProvider.FindFiles(folderPath, id + "*")
                .Where(path => string.Equals(Path.GetFileNameWithoutExtension(path), id, StringComparison.OrdinalIgnoreCase))
                .OrderBy(path => path, StringComparer.Ordinal)
                .FirstOrDefault();
        }
    }
}
