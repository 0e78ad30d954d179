using Cyriro.Mobile.Models.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Tracks uploads of workflow files, each linked to a workflow version.
    /// </summary>
    public interface IWorkflowFileSyncTaskRepository
    {
        /// <summary>
        /// The platform sync queue id is set later through SetPlatformSyncQueueRequestIdAsync.
        /// </summary>
        Task Insert(WorkflowFileSyncTask workflowFileSyncTask);

        /// <summary>
        /// Removes the task by its local sync task id.
        /// </summary>
        Task Delete(Guid syncTaskId);

        /// <summary>
        /// Sets the platform's id for the sync task
        /// </summary>
        /// <param name="syncTaskId">local id of the sync task</param>
        /// <param name="platformSyncQueueRequestId">platform id for the sync task</param>
        /// <returns>SetPlatformSyncQueueRequestIdAsync</returns>
        Task SetPlatformSyncQueueRequestIdAsync(Guid syncTaskId, string platformSyncQueueRequestId);

        /// <summary>
        /// Can return several tasks, because one workflow version may have more than one file sync
        /// task.
        /// </summary>
        Task<IList<WorkflowFileSyncTask>> GetWorkflowFileSyncByVersionId(Guid versionId);
    }
}
