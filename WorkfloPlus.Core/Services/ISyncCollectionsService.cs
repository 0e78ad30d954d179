using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Syncs collections from the server and checks their CSV data files on the device.
    /// </summary>
    public interface ISyncCollectionsService
    {
        /// <summary>
        /// Syncs collections
        /// </summary>
        /// <returns></returns>
        Task<GetApiResult<CollectionResponseModel>> SyncAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Checks whether a collection CSV file exists - used for determining whether a collection is downloaded or not (since
        /// the metadata may exist in realm but the interactivetable wont show up because the underlying data is not accessible
        /// because the file does not exist)
        /// </summary>
        /// <param name="fileName">the file name e.g. location.area</param>
        /// <returns>true if it exists, false if it doesnt</returns>
        bool CollectionCsvFileExists(string fileName);

        /// <summary>
        /// Checks if CSV imports remain or not and imports them
        /// </summary>
        Task CheckForIncompleteCSVImportsAsync();
    }
}
