using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Resource;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Repository class implements the methods which are to be performed with a resource. 
    /// Contains methods like Delete and Update, GetResource etc. 
    /// </summary>
    public interface IResourceRepository
    {
        /// <summary>
        /// Async Method for creating or updating Resource Model
        /// </summary>
        /// <param name="resourceModel"></param>
        /// <returns></returns>
        Task<bool> CreateOrUpdateAsync(ResourceModel resourceModel);

        /// <summary>
        /// Synchronous form of CreateOrUpdateAsync; a supplied transaction groups this write with
        /// others, for example during a job delete.
        /// </summary>
        bool CreateOrUpdate(ResourceModel resourceModel, IDataStoreTransaction transaction = null);

        /// <summary>
        /// Asynchronous method for getting Resource from a specific ResourceId if it exists in the local repository.
        /// </summary>
        /// <param name="resourceId"> Resource to be search for in the local data store.</param>
        /// <returns>ResourceModel for the gievn ResourceId if exists in the respository, null otherwise.</returns>
        Task<ResourceModel> GetResourceIfExistsAsync(Guid resourceId);

        /// <summary>
        /// Deletes all resources for a given JobInstanceId
        /// </summary>
        /// <param name="jobInstanceId"></param>
        /// <returns></returns>
        Task<bool> DeleteAllResourcesForJobInstanceIdAsync(Guid jobInstanceId);

        /// <summary>
        /// Deletes all resources for a given JobInstanceId
        /// </summary>
        /// <param name="jobInstanceId"></param>
        /// <returns></returns>
        bool DeleteAllResourcesForJobInstanceId(Guid jobInstanceId, IDataStoreTransaction transaction = null);

        /// <summary>
        /// Returns the resource records linked to one job instance, as a list that callers can
        /// enumerate more than once.
        /// </summary>
        Task<IList<ResourceModel>> GetResourcesForJobInstanceIdAsync(Guid jobInstanceId);
    }
}
