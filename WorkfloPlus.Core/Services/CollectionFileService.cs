using System.Collections.Generic;
using System.IO;
using Cyriro.Mobile.Components.StorageProvider;
using WorkfloPlus.Core.Repositories;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Reads the rows of a downloaded collection file, which is stored in external storage under
    /// the collection id (as SyncCollectionsService and the download service name it).
    /// </summary>
    public class CollectionFileService : ICollectionFileService
    {
        private readonly ICollectionFileRepository _collectionFileRepository;
        private readonly IStorageProvider<Stream> _streamStorageProvider;

        public CollectionFileService(ICollectionFileRepository collectionFileRepository, IStorageProvider<Stream> streamStorageProvider)
        {
            _collectionFileRepository = collectionFileRepository;
            _streamStorageProvider = streamStorageProvider;
        }

        /// <summary>
        /// Returns an empty list when the collection has no file on the device.
        /// </summary>
        public IList<dynamic> GetCollectionData(string collectionId)
        {
            Exception.Throw.IfNullOrEmpty(collectionId, nameof(collectionId));

            var path = _streamStorageProvider.GetPath(true, collectionId);
            if (!_streamStorageProvider.CheckFileExists(path))
            {
                return new List<dynamic>();
            }

            return _collectionFileRepository.GetCollectionData(path);
        }
    }
}
