/*
 * Maps job status both ways between the stored JobInstanceStatus and the contract JobStatus, one
 * to one for Active, Paused, Aborted and Completed. Any other value throws, with a message naming
 * the side that lacks it.
 */
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Models.Job;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
    public class JobStatusBuilder : IJobStatusBuilder
    {
        /// <summary>
        /// Stored to contract. An instance status outside the four shared values throws "Server
        /// does not support".
        /// </summary>
        public JobStatus MapJobStatus(JobInstanceStatus jobInstanceStatus)
        {
            switch (jobInstanceStatus)
            {
                case JobInstanceStatus.Completed:
                    return JobStatus.Completed;
                case JobInstanceStatus.Aborted:
                    return JobStatus.Aborted;
                case JobInstanceStatus.Paused:
                    return JobStatus.Paused;
                case JobInstanceStatus.Active:
                    return JobStatus.Active;
                default:
                    throw new WorkfloPlusException($"Server does not support {jobInstanceStatus}");
            }
        }

        /// <summary>
        /// Contract to stored, chosen by the parameter type. A status outside the four shared
        /// values throws "Client does not support".
        /// </summary>
        public JobInstanceStatus MapJobStatus(JobStatus jobStatus)
        {
            switch (jobStatus)
            {
                case JobStatus.Active:
                    return JobInstanceStatus.Active;
                case JobStatus.Paused:
                    return JobInstanceStatus.Paused;
                case JobStatus.Aborted:
                    return JobInstanceStatus.Aborted;
                case JobStatus.Completed:
                    return JobInstanceStatus.Completed;
                default:
                    throw new WorkfloPlusException($"Client does not support {jobStatus}");
            }
        }
    }
}
