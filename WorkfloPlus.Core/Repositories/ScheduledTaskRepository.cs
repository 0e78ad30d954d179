/*
 * Persists ScheduledTask models in the async data store by mapping each one to and from a
 * ScheduledTaskTableModel row with AutoMapper. Writes map the model to a row and pass it to the
 * store, either as insert-or-update or as a plain update. Reads select rows by parent job id,
 * ClientJobId or TaskId and map them back. Deleting for a job reads the matching rows first and
 * then deletes that set.
 */
using AutoMapper;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Scheduler;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkfloPlus.Core.Repositories.TableModels;

namespace WorkfloPlus.Core.Repositories
{
    public class ScheduledTaskRepository : IScheduledTaskRepository
    {
        #region Private Members

        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IMapper _mapper;

        #endregion

        #region Constructor

        public ScheduledTaskRepository(IDataStoreAsync dataStoreAsync, IMapper mapper)
        {
            _dataStoreAsync = dataStoreAsync;
            _mapper = mapper;
        }

        #endregion

        #region IScheduledTaskRepository implementation

        /// <summary>
        /// Stores a single task
        /// </summary>
        /// <param name="scheduledTask"></param>
        /// <returns></returns>
        public Task<bool> StoreAsync(ScheduledTask scheduledTask)
        {
            // The method is not async, so a null argument throws here when the method is called
            // rather than through the returned task.
            Exception.Throw.IfNull(scheduledTask, nameof(scheduledTask));

            var tableModel = _mapper.Map<ScheduledTaskTableModel>(scheduledTask);

            // Insert-or-update means storing a task whose row already exists overwrites it instead
            // of adding a second row; the store's bool result is returned unchanged.
            return _dataStoreAsync.InsertOrUpdateAsync(tableModel);
        }

        /// <summary>
        /// Gets tasks by job instance
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns>ScheduledTask model</returns>
        public async Task<IEnumerable<ScheduledTask>> GetAllScheduledTasksForScheduledJobIdAsync(string jobId)
        {
            var taskTableModels = await _dataStoreAsync.ReadAsync<ScheduledTaskTableModel>(x => x.ParentScheduledJobId == jobId);

            // Every row whose ParentScheduledJobId equals jobId is mapped into a List of
            // ScheduledTask.
            return _mapper.Map<IEnumerable<ScheduledTaskTableModel>, List<ScheduledTask>>(taskTableModels);
        }

        /// <summary>
        /// Returns Task for the specified task Id
        /// </summary>
        /// <param name="taskClientId"></param>
        /// <returns></returns>
        public async Task<ScheduledTask> GetScheduledTaskByClientTaskIdAsync(string taskClientId)
        {
            Exception.Throw.IfNull(taskClientId, nameof(taskClientId));

            // Matches the row's ClientJobId column against taskClientId, and FindAsync yields a
            // single row rather than a list.
            var tableModel = await _dataStoreAsync.FindAsync<ScheduledTaskTableModel>(x => x.ClientJobId == taskClientId);

            return _mapper.Map<ScheduledTask>(tableModel);
        }

        /// <summary>
        /// Returns the task for the specified task id
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public async Task<ScheduledTask> GetScheduledTaskByScheduledTaskIdAsync(string taskId)
        {
            Exception.Throw.IfNull(taskId, nameof(taskId));

            var tableModel = await _dataStoreAsync.FindAsync<ScheduledTaskTableModel>(x => x.TaskId == taskId);

            return _mapper.Map<ScheduledTask>(tableModel);
        }

        /// <summary>
        /// Updates a task
        /// </summary>
        /// <param name="taskModel"></param>
        /// <returns></returns>
        public async Task<bool> UpdateAsync(ScheduledTask taskModel)
        {
            Exception.Throw.IfNull(taskModel, nameof(taskModel));

            var tableModel = _mapper.Map<ScheduledTaskTableModel>(taskModel);

            // Unlike StoreAsync, this calls update only, and because the method is async a failed
            // null check surfaces through the returned task.
            return await _dataStoreAsync.UpdateAsync(tableModel);
        }

        /// <summary>
        /// Deletes all ScheduledTasks for a given job
        /// </summary>
        /// <param name="jobId"></param>
        public async Task DeleteByJobIdAsync(string jobId)
        {
            Exception.Throw.IfNullOrEmpty(jobId, nameof(jobId));

            var taskTableModels = await _dataStoreAsync.ReadAsync<ScheduledTaskTableModel>(x => x.ParentScheduledJobId == jobId);

            // Only the rows returned by the read above are deleted; the read and the delete are
            // separate store calls.
            await _dataStoreAsync.DeleteAsync(taskTableModels);
        }


        #endregion
    }
}
