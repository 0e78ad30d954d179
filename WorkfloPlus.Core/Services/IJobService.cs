/*
 * Reads jobs, resolves a workflow file path from a folder name, keeps a last-updated date for jobs
 * and fetches a workflow's users.
 */
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Models.Job;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core.Services
{
    public interface IJobService
    {
        Task<IEnumerable<JobModel>> GetAllJobAsync();

        Task<JobModel> GetJobByJobIdAsync(Guid jobId, Guid? versionId);

        string GetWorkflowFilePath(string folderName);

        DateTime GetJobsLastUpdatedDate();

        void UpdateJobsLastUpdatedDate();

        /// <summary>
        /// The result pairs a web call status with the user list.
        /// </summary>
        Task<Tuple<WebCallSuccessStatus, IList<User>>> GetUsersForWorkflowAsync(Guid jobId, System.Threading.CancellationToken cancellationToken);
    }
}
