/*
 * Reads and updates scheduled jobs and moves their scheduled tasks through start, pause, complete
 * and abandon, each returning the affected task. Jobs are found by string id; tasks by job id and
 * id, or by a client or instance id.
 */
using Cyriro.Mobile.Models.Scheduler;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;

namespace WorkfloPlus.Core.Services
{
    public interface IScheduledJobService
    {
        Task<IList<ScheduledJobModel>> GetAllScheduledJobsAsync();

        /// <summary>
        /// The params array lets callers list any number of states inline.
        /// </summary>
        Task<IList<ScheduledJobModel>> GetAllScheduledJobsAsync(params int[] states);

        Task<ScheduledJobModel> GetScheduledJobByScheduledJobIdAsync(string id);

        Task<ScheduledJobModel> ViewScheduledJobModelAsync(string id);

        Task<ScheduledTask> StartScheduledTaskModelAsync(string jobId, string id, string instanceId);

        Task<ScheduledTask> StartScheduledTaskModelAsync(string instanceId);

        Task<ScheduledTask> PauseScheduledTaskModelByClientIdAsync(string instanceId);

        Task<bool> UpdateScheduledJobAsync(ScheduledJobModel jobModel);

        Task<ScheduledTask> CompleteScheduledTaskModelByClientIdAsync(string id);

        Task<ScheduledTask> AbandonScheduledTaskModelAsync(string jobId, string id);
    }
}
