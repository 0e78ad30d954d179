/*
 * Applies a server JobModel to the local job instances, or deletes a local instance; both calls
 * are asynchronous.
 */
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Job;

namespace WorkfloPlus.Core.Services.Support
{
	public interface ISyncJobInstanceUpdater
	{
		Task UpdateJobInstanceAsync(WebApi.Jobs.DataContracts.JobModel jobModel);

		Task DeleteJobInstanceAsync(JobInstanceModel jobInstanceModel);
	}
}
