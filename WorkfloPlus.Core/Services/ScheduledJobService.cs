/*
 * Reads scheduled jobs and their tasks from two repositories and moves tasks and their parent jobs
 * through state changes. Each change stamps Updated with the date-time provider's current time.
 * Some methods find a task through its parent job's Tasks list, which is loaded from the task
 * repository by JobId. Others look the task up directly by client task id. Start by ids, complete
 * and abandon save the task first and then the job through UpdateScheduledJobStatusAsync. A record
 * that cannot be found is reported through Exception.Throw.IfNull.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Models.Scheduler;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;

namespace WorkfloPlus.Core.Services
{
    public class ScheduledJobService : IScheduledJobService
    {
        private readonly IScheduledJobRepository _scheduledJobRepository;
        private readonly IScheduledTaskRepository _scheduledTaskRepository;
        private readonly IDateTimeProvider _dateTimeProvider;

        public ScheduledJobService(IScheduledJobRepository scheduledJobRepository, IDateTimeProvider dateTimeProvider, IScheduledTaskRepository scheduledTaskRepository)
        {
            _scheduledJobRepository = scheduledJobRepository;
            _scheduledTaskRepository = scheduledTaskRepository;
            _dateTimeProvider = dateTimeProvider;
        }

        [ExcludeFromCodeCoverage]
        public async Task<IList<ScheduledJobModel>> GetAllScheduledJobsAsync()
        {
            // ToList runs the repository query once and returns a list the caller can index.
            return (await _scheduledJobRepository.GetAllScheduledJobsAsync()).ToList();
        }

        public async Task<IList<ScheduledJobModel>> GetAllScheduledJobsAsync(params int[] states)
        {
            // The states are passed to the repository as plain integers.
            return (await _scheduledJobRepository.GetAllScheduledJobsAsync(states)).ToList();
        }

        /// <summary>
        /// Returns null when no job matches; otherwise the job comes back with its Tasks list
        /// filled.
        /// </summary>
        public async Task<ScheduledJobModel> GetScheduledJobByScheduledJobIdAsync(string id)
        {
            var jobModel = await _scheduledJobRepository.GetScheduledJobByScheduledJobIdAsync(id);
            if (jobModel != null)
            {
                jobModel.Tasks = (await _scheduledTaskRepository.GetAllScheduledTasksForScheduledJobIdAsync(jobModel.JobId)).ToList();
            }
            return jobModel;
        }

        public async Task<ScheduledJobModel> ViewScheduledJobModelAsync(string id)
        {
            var jobModel = await _scheduledJobRepository.GetScheduledJobByScheduledJobIdAsync(id);
            if (jobModel != null)
            {
                jobModel.Tasks = (await _scheduledTaskRepository.GetAllScheduledTasksForScheduledJobIdAsync(jobModel.JobId)).ToList();
            }

            // This null check comes after the task loading, which the earlier null test skips for
            // a missing job.
            Exception.Throw.IfNull(jobModel, $"Job with id {id} not found in the database");

            // The job is set to ViewedFirst on every call, whatever state it held before.
            return await UpdateScheduledJobStatusAsync(jobModel, ScheduledJobState.ViewedFirst);
            
        }

        /// <summary>
        /// Starts a task found inside its parent job. instanceId is saved as the task's
        /// ClientJobId, and the parent job becomes Active.
        /// </summary>
        public async Task<ScheduledTask> StartScheduledTaskModelAsync(string jobId, string id, string instanceId)
        {
            Exception.Throw.IfNull(jobId,"jobId");
            Exception.Throw.IfNull(id, "id");
            Exception.Throw.IfNull(instanceId,"instanceId");

            var jobModel = await _scheduledJobRepository.GetScheduledJobByScheduledJobIdAsync(jobId);
            if (jobModel != null)
            {
                jobModel.Tasks = (await _scheduledTaskRepository.GetAllScheduledTasksForScheduledJobIdAsync(jobModel.JobId)).ToList();
            }
            
            // FirstOrDefault takes the first task whose TaskId matches and gives null when none
            // does, which the next check turns into an exception.
            var taskModel = jobModel.Tasks
                .FirstOrDefault(x => x.TaskId == id);
            
            Exception.Throw.IfNull(taskModel, $"Task with id {id} not found in the database");
            
            taskModel.ClientJobId = instanceId;
            taskModel.Updated = _dateTimeProvider.GetCurrentDateTime();
            taskModel.State = ScheduledTaskState.Start;
            // The task is saved before the job, so if the job update throws, the task is already
            // in Start.
            await _scheduledTaskRepository.UpdateAsync(taskModel);
            await UpdateScheduledJobStatusAsync(jobModel, ScheduledJobState.Active);
            
            return taskModel;
        }
        /// <summary>
        /// This overload finds the task by client task id and changes only the task; the parent
        /// job's state stays as it is.
        /// </summary>
        public async Task<ScheduledTask> StartScheduledTaskModelAsync(string instanceId)
        {
            Exception.Throw.IfNull(instanceId, "instanceId");
            
            var taskModel = await _scheduledTaskRepository.GetScheduledTaskByClientTaskIdAsync(instanceId);
            
            Exception.Throw.IfNull(taskModel, $"Task with id {instanceId} not found in the database");
            
            taskModel.State = ScheduledTaskState.Start;
            taskModel.Updated =_dateTimeProvider.GetCurrentDateTime();
            await _scheduledTaskRepository.UpdateAsync(taskModel);
            
            return taskModel;
        }
        /// <summary>
        /// Pausing changes only the task; the parent job keeps its current state.
        /// </summary>
        public async Task<ScheduledTask> PauseScheduledTaskModelByClientIdAsync(string instanceId)
        {
            Exception.Throw.IfNull(instanceId,"instanceId");
            
            var taskModel = await _scheduledTaskRepository.GetScheduledTaskByClientTaskIdAsync(instanceId);
            Exception.Throw.IfNull(taskModel, $"Task with id {instanceId} not found in the database");
            
            taskModel.State = ScheduledTaskState.Pause;
            taskModel.Updated = _dateTimeProvider.GetCurrentDateTime();
            await _scheduledTaskRepository.UpdateAsync(taskModel);
            return taskModel;
        }

        public Task<bool> UpdateScheduledJobAsync(ScheduledJobModel jobModel)
        {
            // Returns the repository's boolean without changing the model.
            return _scheduledJobRepository.UpdateAsync(jobModel);
        }

        public async Task<ScheduledTask> CompleteScheduledTaskModelByClientIdAsync(string id)
        {
            Exception.Throw.IfNull(id, "id");
            
            var taskModel = await _scheduledTaskRepository.GetScheduledTaskByClientTaskIdAsync(id);
            
            Exception.Throw.IfNull(taskModel, $"Task with id {id} not found in the database");
            
            taskModel.State = ScheduledTaskState.Completed;
            taskModel.Updated = _dateTimeProvider.GetCurrentDateTime();
            await _scheduledTaskRepository.UpdateAsync(taskModel);
            
            // The parent job is looked up through the task's ParentScheduledJobId. Its Tasks list
            // is not loaded before it is saved as ActiveCompletion.
            var  jobModel = await _scheduledJobRepository.GetScheduledJobByScheduledJobIdAsync(taskModel.ParentScheduledJobId);
            
            await UpdateScheduledJobStatusAsync(jobModel, ScheduledJobState.ActiveCompletion);
            
            return taskModel;
        }

        /// <summary>
        /// Abandoning a task also sets its parent job to Abandon.
        /// </summary>
        public async Task<ScheduledTask> AbandonScheduledTaskModelAsync(string jobId, string id)
        {
            Exception.Throw.IfNull(jobId, "jobId");
            Exception.Throw.IfNull(id, "id");
            
            var jobModel = await _scheduledJobRepository.GetScheduledJobByScheduledJobIdAsync(jobId);
            if (jobModel != null)
            {
                jobModel.Tasks = (await _scheduledTaskRepository.GetAllScheduledTasksForScheduledJobIdAsync(jobModel.JobId)).ToList();
            }
            
            var taskModel = jobModel.Tasks
                .FirstOrDefault(x => x.TaskId == id);
            
            Exception.Throw.IfNull(taskModel, $"Task with id {id} not found in the database");

            taskModel.State = ScheduledTaskState.Abandon;
            taskModel.Updated = _dateTimeProvider.GetCurrentDateTime();
            await _scheduledTaskRepository.UpdateAsync(taskModel);
            await UpdateScheduledJobStatusAsync(jobModel, ScheduledJobState.Abandon);
            
            return taskModel;
        }

        /// <summary>
        /// Changes the given model in place, saves it, and returns the same instance whatever the
        /// update reports.
        /// </summary>
        private async Task<ScheduledJobModel> UpdateScheduledJobStatusAsync(ScheduledJobModel jobModel, ScheduledJobState state)
        {
            jobModel.State = state;
            jobModel.Updated = _dateTimeProvider.GetCurrentDateTime();
            await UpdateScheduledJobAsync(jobModel);
            return jobModel;

        }
    }
}
