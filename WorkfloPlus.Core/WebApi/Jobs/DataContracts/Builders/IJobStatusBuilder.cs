/*
 * Maps job status in both directions between the client JobInstanceStatus and the server
 * JobStatus.
 */
using Cyriro.Mobile.Models.Job;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
	public interface IJobStatusBuilder
	{
		JobStatus MapJobStatus(JobInstanceStatus jobInstanceStatus);
		JobInstanceStatus MapJobStatus(JobStatus jobStatus);
	}
}
