using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Job;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Contains the different methods for Storing or Updating the JobModel
    /// </summary>
    public interface IJobRepository
    {
        /// <summary>
        /// Async Method for fetching all the locally stored JobModels
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<JobModel>> GetAllJobsAsync();

        /// <summary>
        /// Method for fetching all the locally stored JobModels
        /// </summary>
        /// <returns></returns>
        IEnumerable<JobModel> GetAllJobs(IDataStoreTransaction transaction = null);

        /// <summary>
        /// Async Method for fetching a specific JobModel by its Id
        /// </summary>
        /// <param name="jobId">The Job Id</param>
        /// <returns></returns>
        Task<JobModel> GetJobByJobIdAsync(Guid jobId, Guid? versionId);

        /// <summary>
        /// Method for Updating an existing Job or Inserting a new one.
        /// This method checks if the job already exists in the local repository and updates it accordingly, adds a new one otherwise.
        /// </summary>
        /// <param name="jobModel"></param>
        /// <returns></returns>
        Task StoreAsync(JobModel jobModel);

        /// <summary>
        /// Synchronous form of StoreAsync; pass a transaction to make the write part of a larger
        /// unit of work, or leave it null to run on its own.
        /// </summary>
        void Store(JobModel jobModel, IDataStoreTransaction transaction = null);

        /// <summary>
        /// Method for deleting a Job and all its related models from the local repository
        /// </summary>
        /// <param name="jobModel"></param>
        /// <returns></returns>
        Task DeleteJobAsync(JobModel jobModel);

        /// <summary>
        /// Synchronous form of DeleteJobAsync; a supplied transaction lets the delete commit or
        /// roll back together with other writes.
        /// </summary>
        void DeleteJob(JobModel jobModel, IDataStoreTransaction transaction = null);
    }
}
