/*
 * Stores WorkflowFileSyncTask records as WorkflowFileSyncTaskTableModel rows, mapping between the
 * two with AutoMapper. Insert and the version lookup map whole models. Delete and the request id
 * setter first fetch the row by its sync task id and then act on that fetched row.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Components.Data;
using WorkfloPlus.Core.Repositories.TableModels;
using WorkflowFileSyncTask = Cyriro.Mobile.Models.Sync.WorkflowFileSyncTask;

namespace WorkfloPlus.Core.Repositories
{
    public class WorkflowFileSyncTaskRepository : IWorkflowFileSyncTaskRepository
    {
        private readonly IDataStoreAsync _dataStoreAsync;
        private readonly IMapper _mapper;

        public WorkflowFileSyncTaskRepository(IDataStoreAsync dataStoreAsync, IMapper mapper)
        {
            _dataStoreAsync = dataStoreAsync;
            _mapper = mapper;
        }

        public async Task Insert(WorkflowFileSyncTask workflowFileSyncTask)
        {
            var workflowFileSyncTaskModel = _mapper.Map<WorkflowFileSyncTaskTableModel>(workflowFileSyncTask);
            // A plain insert rather than insert-or-update.
            await _dataStoreAsync.InsertAsync(workflowFileSyncTaskModel);
        }

        public async Task Delete(Guid syncTaskId)
        {
            var workflowFileSyncTaskTableModel = await _dataStoreAsync.FindAsync<WorkflowFileSyncTaskTableModel>(syncTaskId);
            await _dataStoreAsync.DeleteAsync(workflowFileSyncTaskTableModel);
        }

        public async Task SetPlatformSyncQueueRequestIdAsync(Guid syncTaskId, string platformSyncQueueRequestId)
        {
            var tableModel = await _dataStoreAsync.FindAsync<WorkflowFileSyncTaskTableModel>(syncTaskId);
            // Read-modify-write: only PlatformSyncQueueRequestId changes, and every other column
            // is written back as it was read.
            tableModel.PlatformSyncQueueRequestId = platformSyncQueueRequestId;
            await _dataStoreAsync.UpdateAsync(tableModel);
        }

        public async Task<IList<WorkflowFileSyncTask>> GetWorkflowFileSyncByVersionId(Guid versionId)
        {
            // An empty Guid is rejected before any query runs.
            Exception.Throw.IfNullOrEmptyGuid(versionId, nameof(versionId));

            var workflowFileSyncTaskTableModels = await _dataStoreAsync.ReadAsync<WorkflowFileSyncTaskTableModel>(x => x.VersionId == versionId);

            // Every row for the version is mapped into a List of WorkflowFileSyncTask.
            return _mapper.Map<IList<WorkflowFileSyncTaskTableModel>, List<WorkflowFileSyncTask>>(workflowFileSyncTaskTableModels);
        }
    }
}
