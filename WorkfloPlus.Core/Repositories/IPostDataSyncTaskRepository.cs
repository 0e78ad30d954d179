using Cyriro.Mobile.Models.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Queue of post-data sync tasks that are kept locally until they are sent. Each task moves
    /// through SyncTaskStatus values, so callers should change status only through these methods
    /// and not by editing tasks directly.
    /// </summary>
    public interface IPostDataSyncTaskRepository
    {
        /// <summary>
        /// Inserts the provided tasks into the local storage for processing
        /// </summary>
        /// <param name="syncTask"></param>
        /// <returns></returns>
        Task Insert(PostDataSyncTask syncTask);

        /// <summary>
        /// Deletes a task from a specific Id
        /// </summary>
        /// <param name="syncTaskId"></param>
        /// <returns></returns>
        Task Delete(Guid syncTaskId);

        /// <summary>
        /// Updates the Status of a SyncTask
        /// </summary>
        /// <param name="syncTaskId"></param>
        /// <param name="syncTaskStatus"></param>
        /// <returns></returns>
        Task UpdateSyncTaskStatusAsync(Guid syncTaskId, SyncTaskStatus syncTaskStatus);

        /// <summary>
        /// Checks if there are any SyncTasks to be process
        /// </summary>
        /// <returns></returns>
        Task<bool> HasPendingSyncTasksAsync();

        /// <summary>
        /// Fetches the Pending(SyncTaskStatus 0) SyncTasks and updates their status to Processing(SyncTaskStatus 1)
        /// </summary>
        /// <returns></returns>
        Task<IList<PostDataSyncTask>> ActivatePendingSyncTasksForProcessingAsync();

        /// <summary>
        /// Fetches the Failed(SyncTaskStatus 6) SyncTasks
        /// </summary>
        /// <returns></returns>
        Task<IList<PostDataSyncTask>> GetActiveSyncTasksThatHavePreviouslyFailedAsync();

        /// <summary>
        /// Fetches the SyncTasks with a Failed(SyncTaskStatus 6) status and updates their status to Processing(SyncTaskStatus 1)
        /// </summary>
        /// <returns></returns>
        Task<IList<PostDataSyncTask>> ActivateFailedSyncTasksForProcessingAsync();

        /// <summary>
        /// Fetches the SyncTasks which are yet to process
        /// </summary>
        /// <returns></returns>
        Task<IList<PostDataSyncTask>> GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync();

        /// <summary>
        /// Checks if there are any outstanding SyncTasks
        /// </summary>
        /// <returns></returns>
        Task<bool> HasOutstandingSyncTasksAsync();
    }
}
