/*
 * Declares storage of job instances: store, update and delete, plus reads of all instances,
 * unfinished or finished ones, a single instance by id, and job suggestions.
 */
using Cyriro.Mobile.Models.Job;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Services
{
    public interface IJobInstanceStorageService
    {
        /// <summary>
        /// Store, delete and update each report success as a bool.
        /// </summary>
        Task<bool> StoreJobInstanceAsync(JobInstanceModel jobInstance);

        Task<bool> DeleteJobInstanceAsync(JobInstanceModel jobInstance);

        Task<bool> UpdateJobInstanceAsync(JobInstanceModel jobInstance);

        Task<IEnumerable<JobInstanceModel>> GetAllJobInstancesAsync();

        Task<IEnumerable<JobSuggestionModel>> GetAllJobSuggestionsAsync();

        Task<IEnumerable<JobInstanceModel>> GetUnfinishedJobInstancesAsync();

        Task<IEnumerable<JobInstanceModel>> GetFinishedJobInstancesAsync();

        Task<JobInstanceModel> GetJobInstanceByJobInstanceIdAsync(Guid jobInstanceId);
    }
}
