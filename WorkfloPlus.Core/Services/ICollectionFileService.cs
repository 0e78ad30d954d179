using System.Collections.Generic;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Reads collection data that has already been imported on the device.
    /// </summary>
    public interface ICollectionFileService
    {
        /// <summary>
        /// Returns the collection data of the collection for the specified 
        /// collection Id
        /// </summary>
        IList<dynamic> GetCollectionData(string collectionId);
    }
}
