/*
 * Applies a downloaded MyWorkflow to the local jobs, or deletes a local job model; both calls are
 * asynchronous.
 */
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core.Services.Support
{
	public interface ISyncJobUpdater
	{
		Task UpdateJobAsync(MyWorkflow workflow);

		Task DeleteJobAsync(JobModel jobModel);
	}
}
