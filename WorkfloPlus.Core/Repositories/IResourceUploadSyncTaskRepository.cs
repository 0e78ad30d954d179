using Cyriro.Mobile.Models.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Repositories
{
    /// <summary>
    /// Contains the methods for performing database operations over the ResourceUploadSyncTask
    /// </summary>
    public interface IResourceUploadSyncTaskRepository
    {
        /// <summary>
        /// Asynchronously inserts a single ResourceUploadSyncTask in the local repository.
        /// </summary>
        /// <param name="resourceUploadSyncTask"> ResourceUploadSyncTask to be stored in the local repository.</param>
        /// <returns>Task.</returns>
        Task InsertAsync(ResourceUploadSyncTask resourceUploadSyncTask);

        /// <summary>
        /// Asynchronously inserts multiple ResourceUploadSyncTask in the local repository.
        /// </summary>
        /// <param name="resourceUploadSyncTasks"> List of ResourceUploadSyncTasks to be stored in the local repository.</param>
        /// <returns>Task.</returns>
        Task InsertManyAsync(IList<ResourceUploadSyncTask> resourceUploadSyncTasks);

        /// <summary>
        /// Asynchronously deletes a ResourceUploadSyncTask from the local repository.
        /// </summary>
        /// <param name="syncTaskId"> SyncTaskId which is to be deleted from the partiuclar SyncTask started.</param>
        /// <returns>Task.</returns>
        Task DeleteAsync(Guid syncTaskId);

        /// <summary>
        /// Asynchronously updates the status of a ReourceUploadSyncTask
        /// </summary>
        /// <param name="syncTaskId">SyncTaskId of the SyncTask that is to be updated.</param>
        /// <param name="syncTaskStatus">Updated status for the SyncTask.</param>
        /// <returns>Task.</returns>
        Task UpdateSyncTaskStatusAsync(Guid syncTaskId, SyncTaskStatus syncTaskStatus);

        /// <summary>
        /// Asynchronously updates the status of a list of ReourceUploadSyncTask
        /// </summary>
        /// <param name="resourceUploadSyncTasks">Lst of Sync Tasks that need to be updated.</param>
        /// <returns>Task.</returns>
        Task UpdateManyAsync(IList<ResourceUploadSyncTask> resourceUploadSyncTasks);

        /// <summary>
        /// Asynchronoulsy sets the platformTaskId of a ResourceUploadSyncTask as the platformRequest Id which is sent by the API after processing the request.
        /// </summary>
        /// <param name="syncTaskId">SyncTaskId for which the platformTaskId has to be updated.</param>
        /// <param name="platformTaskId">platformRequestId to be set for the given SyncTask.</param>
        /// <returns>Task.</returns>
        Task UpdatePlatformTaskIdAsync(Guid syncTaskId, long? platformTaskId);

        /// <summary>
        /// Fetches all the ResourceUploadSyncTasks asynchronously.
        /// </summary>
        /// <returns>List of ResourceUploadSyncTask.</returns>
        Task<IList<ResourceUploadSyncTask>> GetAllResourceUploadSyncTasksAsync();

        /// <summary>
        /// Fetches the combined filesize of all the ResourceUploadSyncTasks for a given JobInstanceId asynchronously.
        /// </summary>
        /// <param name="jobInstanceId">JobInstanceId for which the file size needs to be calculated.</param>
        /// <returns>long which represents the file size.</returns>
        Task<long> GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(Guid jobInstanceId);               //Retrieve the combined file size of all the outstanding sync tasks for a given JobInstanceId

        /// <summary>
        /// Fetches the combined filesize of all the ResourceUploadSyncTasks asynchronously.
        /// </summary>
        /// <returns>long which represents the file size.</returns>
        Task<long> GetOutstandingSyncTasksFileSizeAsync();                               //Retrieve the combined file size of all the outstanding sync tasks

        /// <summary>
        /// Checks the repository asynchronously to see if any outstanding SyncTasks are present.
        /// </summary>
        /// <returns>True if any outstanding sync tasks are found, false otherwise.</returns>
        Task<bool> HasOutstandingSyncTasksAsync();

        /// <summary>
        /// Checks the repository asynchronously to see if any outstanding SyncTasks are present for a given JobInstanceId
        /// </summary>
        /// <param name="jobInstanceId">JobInstanceId of the job.</param>
        /// <returns>True if any outstanding sync tasks are found, false otherwise.</returns>
        Task<bool> HasOutstandingSyncTasksForJobInstanceIdAsync(Guid jobInstanceId);     //Checks if there are any outstanding sync tasks for the given JobInstanceId

        /// <summary>
        /// Checks the repository asynchronously to see if any pending SyncTasks are present.
        /// </summary>
        /// <returns>True if any outstanding sync tasks are found, false otherwise.</returns>
        Task<bool> HasPendingSyncTasksAsync();                                           //Checks if there are any pending sync tasks

        /// <summary>
        /// Returns a list of Guids representing the jobInstances for which SyncTasks are present.
        /// </summary>
        /// <returns>Collection of JobInstanceIds.</returns>
        Task<IEnumerable<Guid>> GetJobInstancesWithOutstandingSyncTasksAsync();          //Retrieves the list of JobInstanceIds for which there are outstanding sync tasks

        /// <summary>
        /// Fetches the pending SyncTasks and marks the Status as Processing.
        /// </summary>
        /// <returns>List of activated ResourceUpload SyncTasks.</returns>
        Task<IList<ResourceUploadSyncTask>> ActivatePendingSyncTasksForProcessingAsync();//Retrieves all the pending sync tasks and updates their status to processing

        /// <summary>
        /// Fetches the all the failed ResourceUploadSyncTasks and marks the status as Processing.
        /// </summary>
        /// <returns>List of activated ResourceUpload SyncTasks.</returns>
        Task<IList<ResourceUploadSyncTask>> ActivateFailedSyncTasksForProcessingAsync();//Retrieves all the failed sync tasks and updates their status to processing

        /// <summary>
        /// Fetches the list of pending SyncTasks asynchronously.
        /// </summary>
        /// <returns>List of pending ResourceUpload SyncTasks.</returns>
        Task<IList<ResourceUploadSyncTask>> GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync(); //Retrieves all the pending sync tasks

        /// <summary>
        /// Fetches the list of SyncTasks with status as Failed asynchronously.
        /// </summary>
        /// <returns>List of SyncTasks with status as Failed.</returns>
        Task<IList<ResourceUploadSyncTask>> GetActiveSyncTasksThatHavePreviouslyFailedAsync(); //Retrieves all the failed sync tasks

        /// <summary>
        /// Fetches the list of SyncTasks with statuses of NotQueued and Unprocessed.
        /// </summary>
        /// <returns>List of SyncTasks with statuses of NotQueued and Unprocessed.</returns>
        Task<IList<ResourceUploadSyncTask>> GetPendingSyncTasksForProcessingAsync();      //Retrieves all the pending sync tasks

        /// <summary>
        /// Updates the FilePath of the file which needs to be uploaded for a given SyncTaskId and BlockNumber
        /// </summary>
        /// <param name="syncTaskId">SyncTaskId of the job.</param>
        /// <param name="blockNumber">BlockNumber of the job.</param>
        /// <param name="blockDataFilePath">Path of the file which needs to be uploaded</param>
        /// <returns>Task.</returns>
        Task UpdateFilePathAsync(Guid syncTaskId, long blockNumber, string blockDataFilePath);

        /// <summary>
        /// Deletes a SyncTask on the basis of a given PlatformId - which represents the JobId sent by the API.
        /// </summary>
        /// <param name="platformId">PlatformId sent by the API.</param>
        /// <returns>Task.</returns>
        Task DeleteFromPlatformIdAsync(long platformId);

        /// <summary>
        /// Updates the status of a SyncTask on the basis of a platformId
        /// </summary>
        /// <param name="platformId">PlatformId sent by the API.</param>
        /// <param name="syncTaskStatus">Status to which the SyncTask needs to be updated.</param>
        /// <returns>Task.</returns>
        Task UpdateSyncTaskStatusFromPlatformIdAsync(long platformId, SyncTaskStatus syncTaskStatus);

        /// <summary>
        /// Resets the status of the SyncTask and its IsProcessing value on the basis of the platformId.
        /// </summary>
        /// <param name="platformId">PlatformId sent by the API.</param>
        /// <returns>Task.</returns>
        Task ResetSyncTaskStatusFromPlatformIdAsync(long platformId);

        /// <summary>
        /// Resets the status of the ReourceUploadSyncTask and its IsProcessing value on the basis of its SyncTaskId.
        /// </summary>
        /// <param name="syncTaskId">SyncTaskId.</param>
        /// <returns>Task.</returns>
        Task ResetSyncTaskStatusFromSyncTaskIdAsync(Guid syncTaskId);

        /// <summary>
        /// Fetches the JobInstanceId and SyncTaskId of a SyncTask for a given PlatformId.
        /// </summary>
        /// <param name="platformId">PlatformId sent by the API.</param>
        /// <returns>List of SyncTasks with combination of JobInstanceId and SyncTaskId.</returns>
        Task<(Guid jobInstanceId, Guid syncTaskId)> GetJobInstanceIdAndSyncTaskIdFromPlatformIdAsync(long platformId);

        /// <summary>
        /// Fetches the failed SyncTasks to be processed.
        /// </summary>
        /// <returns>List of failed SyncTasks.</returns>
        Task<IList<ResourceUploadSyncTask>> GetFailedSyncTasksForProcessingAsync();

        /// <summary>
        /// Updates the status of a failed SyncTask.
        /// </summary>
        /// <param name="syncTaskId">SyncTaskId of the failed job.</param>
        /// <returns>Task.</returns>
        Task UpdateFailedSyncTaskStatusAsync(Guid syncTaskId);

        /// <summary>
        /// Fetches the SyncTask on the basis of its SyncTaskId
        /// </summary>
        /// <param name="syncTaskId">SyncTaskId of the job.</param>
        /// <returns>Task.</returns>
        Task<ResourceUploadSyncTask> GetResourceUploadSyncTask(Guid syncTaskId);
    }
}
