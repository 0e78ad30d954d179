/*
 * Server-side job states exchanged with the API and mapped by IJobStatusBuilder.
 */
namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
	public enum JobStatus
	{
		Active,
		Paused,
		Aborted,
		Completed
	}
}
