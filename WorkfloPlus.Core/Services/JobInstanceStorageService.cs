using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.Repositories;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Service that provides access to Job storage and retrieval
    /// </summary>
    public class JobInstanceStorageService : IJobInstanceStorageService
    {
        /// <summary>
        /// This service covers storage only and has no date or web dependencies, so nothing here
        /// changes status or timestamps.
        /// </summary>
        private readonly IJobInstanceRepository _jobInstanceRepository;
        private readonly IJobSuggestionRepository _jobSuggestionRepository;

        /// <summary>
        /// Construct this service instance
        /// </summary>
        /// <param name="jobInstanceRepository">The repository used to store and retrieve job instance data</param>
        /// <param name="jobSuggestionRepository">The repository used to store and retrieve job suggestion data</param>
        public JobInstanceStorageService(IJobInstanceRepository jobInstanceRepository, IJobSuggestionRepository jobSuggestionRepository)
        {
            _jobInstanceRepository = jobInstanceRepository;
            _jobSuggestionRepository = jobSuggestionRepository;
        }

        /// <summary>
        /// Stores a job instance
        /// </summary>
        /// <param name="jobInstance">The job instance to store</param>
        /// <returns>True if the job instance was stored, false if a job instance with the same identifier already exists</returns>
        public Task<bool> StoreJobInstanceAsync(JobInstanceModel jobInstance)
        {
            // Returns false rather than throwing when an instance with the same identifier already
            // exists.
            return _jobInstanceRepository.StoreAsync(jobInstance);
        }

        /// <summary>
        /// Deletes a job instance
        /// </summary>
        /// <param name="jobInstance">The job instance to delete</param>
        /// <returns>True if the job instance was deleted</returns>
        public Task<bool> DeleteJobInstanceAsync(JobInstanceModel jobInstance)
        {
            return _jobInstanceRepository.DeleteAsync(jobInstance);
        }

        /// <summary>
        /// Updates a job instance
        /// </summary>
        /// <param name="jobInstance">The job instance to update</param>
        /// <returns>True if the job instance was updated</returns>
        public Task<bool> UpdateJobInstanceAsync(JobInstanceModel jobInstance)
        {
            return _jobInstanceRepository.UpdateAsync(jobInstance);
        }

        /// <summary>
        /// Get all job instances on the device
        /// </summary>
        /// <returns>All job instances on the device</returns>
        public async Task<IEnumerable<JobInstanceModel>> GetAllJobInstancesAsync()
        {
            return await _jobInstanceRepository.GetAllJobInstancesAsync();
        }

        /// <summary>
        /// Get all the unfinished job instances on the device
        /// </summary>
        /// <returns>All unfinished job instances on the device</returns>
        public async Task<IEnumerable<JobInstanceModel>> GetUnfinishedJobInstancesAsync()
        {
            // The split between finished and unfinished is decided by the repository, not by this
            // service.
            return await _jobInstanceRepository.GetUnfinishedJobInstancesAsync();
        }

        /// <summary>
        /// Get all the finished job instances on the device
        /// </summary>
        /// <returns>All finished job instances on the device</returns>
        public async Task<IEnumerable<JobInstanceModel>> GetFinishedJobInstancesAsync()
        {
            return await _jobInstanceRepository.GetFinishedJobInstancesAsync();
        }

        /// <summary>
        /// Gets a job instance using an identifier
        /// </summary>
        /// <param name="jobInstanceId">The ID of the job instance to retrieve</param>
        /// <returns>If exists; a job instance that matches the provided job instance identifier. If not; a null response</returns>
        public async Task<JobInstanceModel> GetJobInstanceByJobInstanceIdAsync(Guid jobInstanceId)
        {
            // Returns null when the identifier is not found; unlike JobInstanceService, no
            // exception is raised here.
            return await _jobInstanceRepository.GetJobInstanceByJobInstanceIdAsync(jobInstanceId);
        }

        /// <summary>
        /// Get all job suggestions on the device
        /// </summary>
        /// <returns>All job suggestions on the device</returns>
        public Task<IEnumerable<JobSuggestionModel>> GetAllJobSuggestionsAsync()
        {
            // Suggestions come from a separate repository from job instances, so storing or
            // deleting an instance does not change them.
            return _jobSuggestionRepository.GetAllJobSuggestionsAsync();
        }
    }
}
