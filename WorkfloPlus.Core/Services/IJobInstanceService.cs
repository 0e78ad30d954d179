using Cyriro.Mobile.Models;
using Cyriro.Mobile.Models.Job;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Controls the lifecycle of a job instance: start, pause, resume, complete, abandon, delete
    /// and assign. Most lifecycle calls return the updated instance, so callers should use the
    /// returned model rather than a copy they already hold, which may be out of date. Storing,
    /// updating and deleting report success as a bool, and callers should check it before they
    /// carry on. StartNewJobInstanceAsync links the new instance to a job version and, where given,
    /// to a scheduled job and task, so later workflow updates and scheduler state stay tied to that
    /// instance. Metadata is optional and may be null. AssignJob makes a web call and so reports a
    /// WebCallSuccessStatus rather than a bool, and it can be cancelled through its token.
    /// SetLastUpdatedDateAsync takes the date from the caller and does not read the clock itself.
    /// </summary>
    public interface IJobInstanceService
    {
        /// <summary>
        /// Abandons a job from the given jobinstanceid, with the given abandont reason if it was provided
        /// </summary>
        /// <param name="jobInstanceId">the job instance id to abandon</param>
        /// <param name="abandonReason">the reason to abandon, can be empty</param>
        /// <returns>Task</returns>
        Task<JobInstanceModel> AbandonJobInstanceAsync(Guid jobInstanceId, string abandonReason);

        /// <summary>
        /// Completes a job instance
        /// </summary>
        /// <returns>will return the job instance that was completed</returns>
        Task<JobInstanceModel> CompleteJobInstanceAsync(Guid jobInstanceId);

        /// <summary>
        /// Deletes a job instance that is about to be stored
        /// </summary>
        /// <returns>will return the job instance that was deleted</returns>
        Task<bool> DeleteJobInstanceAsync(JobInstanceModel jobInstance);

        /// <summary>
        /// Gets all the job instances
        /// </summary>
        /// <returns>Returns a list of job instances</returns>
        Task<IEnumerable<JobInstanceModel>> GetAllJobInstancesAsync();

        /// <summary>
        /// Gets a specific job instance with the given id
        /// </summary>
        /// <param name="jobInstanceId">The job instance id</param>
        /// <returns>Returns the job instance model if found</returns>
        Task<JobInstanceModel> GetJobInstanceByJobInstanceIdAsync(Guid jobInstanceId);

        /// <summary>
        /// Pauses the job instance
        /// </summary>
        /// <returns>will return the job instance that was paused</returns>
        Task<JobInstanceModel> PauseJobInstanceAsync(Guid jobInstanceId);

        /// <summary>
        /// Resumes the job instance
        /// </summary>
        /// <returns>will return the job instance that was resumed</returns>
        Task<JobInstanceModel> ResumeJobInstanceAsync(Guid jobInstanceId);

        /// <summary>
        /// Sets the last updated date of a specific job instance 
        /// </summary>
        /// <param name="jobInstanceId"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        Task<JobInstanceModel> SetLastUpdatedDateAsync(Guid jobInstanceId, DateTime dateTime);

        /// <summary>
        /// Starts a new job instance
        /// </summary>
        /// <param name="jobId">The job id of which a new job instance is created off</param>
        /// <param name="name">The name of the job instance</param>
        /// <param name="jobVersionId">The job id version to track updated workflows</param>
        /// <param name="metadata">[OPTIONAL] Any additional meta data of which will be stored in the job instance</param>
        /// <returns>will return the started job instance</returns>
        Task<JobInstanceModel> StartNewJobInstanceAsync(Guid jobId, string name, Guid jobVersionId, string scheduledJobId, string scheduledTaskId, IDictionary<string, string> metadata = null);

        /// <summary>
        /// Stores / insert a job instance
        /// </summary>
        /// <returns>will return true if it has been saved</returns>
        Task<bool> StoreJobInstanceAsync(JobInstanceModel jobInstance);

        /// <summary>
        /// Updates an existing job instance
        /// </summary>
        /// <returns>will return true if it has been updated</returns>
        Task<bool> UpdateJobInstanceAsync(JobInstanceModel jobInstance);

        /// <summary>
        /// Assigns chosen user to this job
        /// </summary>
        /// <param name="jobInstanceId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<WebCallSuccessStatus> AssignJob(Guid jobInstanceId, string userId, System.Threading.CancellationToken cancellationToken);
    }
}
