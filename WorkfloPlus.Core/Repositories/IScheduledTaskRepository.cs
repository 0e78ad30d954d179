using Cyriro.Mobile.Models.Scheduler;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Contains methods for interacting with GetScheduledTasks
    /// </summary>
    public interface IScheduledTaskRepository
    {
        /// <summary>
        /// Storees ScheduledTask
        /// </summary>
        /// <param name="scheduledTask"></param>
        /// <returns></returns>
        Task<bool> StoreAsync(ScheduledTask scheduledTask); //Inserts if task doesn't exist, updates if it exists

        /// <summary>
        /// Retrieves ScheduledTask by ScheduledJobId
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        Task<IEnumerable<ScheduledTask>> GetAllScheduledTasksForScheduledJobIdAsync(string jobId);

        /// <summary>
        /// Retrieves ScheduledTask by ScheduledTaskId.
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        Task<ScheduledTask> GetScheduledTaskByScheduledTaskIdAsync(string taskId);

        /// <summary>
        /// Retrieves ScheduledTask by ClientTaskId.
        /// </summary>
        /// <param name="taskClientId"></param>
        /// <returns></returns>
        Task<ScheduledTask> GetScheduledTaskByClientTaskIdAsync(string taskClientId);

        /// <summary>
        /// Updates ScheduledTask.
        /// </summary>
        /// <param name="taskModel"></param>
        /// <returns></returns>
        Task<bool> UpdateAsync(ScheduledTask taskModel);                //Updates properites according to the task

        /// <summary>
        /// Deletes ScheduledTask by JobId
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        Task DeleteByJobIdAsync(string jobId);
    }
}
