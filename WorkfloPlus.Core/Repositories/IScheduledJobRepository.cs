/*
 * Declares local storage for scheduled jobs: store, update, delete, and lookups by string id or by
 * state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;

namespace WorkfloPlus.Core.Repositories
{
    public interface IScheduledJobRepository
    {
        Task<bool> StoreAsync(ScheduledJobModel scheduledJob);

        Task<IEnumerable<ScheduledJobModel>> GetAllScheduledJobsAsync();
        
        /// <summary>
        /// Overload that takes an array of integer states to select jobs by.
        /// </summary>
        Task<IEnumerable<ScheduledJobModel>> GetAllScheduledJobsAsync(int[] states);

        Task<ScheduledJobModel> GetScheduledJobByScheduledJobIdAsync(string id);

        Task DeleteAsync(ScheduledJobModel jobToDelete);

        Task<bool> UpdateAsync(ScheduledJobModel jobModel);
    }
}
