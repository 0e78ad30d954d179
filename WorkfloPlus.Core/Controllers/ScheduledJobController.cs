/*
 * Wraps the scheduled job service's state transitions for scheduled tasks. Each bool method
 * compares the returned task's State with the one its transition targets and reports true only on
 * a match. The three-argument start returns the task itself instead.
 */
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Scheduler;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    public class ScheduledJobController : IScheduledJobController
    {
        private readonly IScheduledJobService _scheduledJobService;
        private readonly ISyncScheduledJobsService _syncScheduledJobsService;

        public ScheduledJobController(IScheduledJobService scheduledJobService, ISyncScheduledJobsService syncScheduledJobsService)
        {
            _scheduledJobService = scheduledJobService;
            this._syncScheduledJobsService = syncScheduledJobsService;
        }

        public async Task<ScheduledTask> StartScheduledTaskModelAsync(string jobId, string id, string instanceId)
        {
            return await _scheduledJobService.StartScheduledTaskModelAsync(jobId, id, instanceId);
        }

        /// <summary>
        /// Succeeds only if the returned task is Running; a task left in any other state yields
        /// false.
        /// </summary>
        public async Task<bool> StartScheduledTaskModelAsync(string instanceId)
        {
            var scheduledTaskModel = await _scheduledJobService.StartScheduledTaskModelAsync(instanceId);
            return scheduledTaskModel.State == ScheduledTaskState.Running;
        }

        /// <summary>
        /// Pause and complete look the task up by a single client id.
        /// </summary>
        public async Task<bool> PauseScheduledTaskModelByClientIdAsync(string instanceId)
        {
            var scheduledTask = await _scheduledJobService.PauseScheduledTaskModelByClientIdAsync(instanceId);
            return scheduledTask.State == ScheduledTaskState.Paused;
        }

        public async Task<bool> CompleteScheduledTaskModelByClientIdAsync(string id)
        {
            var scheduledTask = await _scheduledJobService.CompleteScheduledTaskModelByClientIdAsync(id);
            return scheduledTask.State == ScheduledTaskState.Complete;
        }

        /// <summary>
        /// Abandon, unlike pause and complete, passes both jobId and id, and it reports true only
        /// if the result is Abandoned.
        /// </summary>
        public async Task<bool> AbandonScheduledTaskModelAsync(string jobId, string id)
        {
            var scheduledTask = await _scheduledJobService.AbandonScheduledTaskModelAsync(jobId, id);
            return scheduledTask.State == ScheduledTaskState.Abandoned;
        }
    }
}
