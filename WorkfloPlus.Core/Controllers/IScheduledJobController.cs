using System.Threading.Tasks;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Scheduler;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Interface for managing scheduled jobs
	/// </summary>
	public interface IScheduledJobController
	{
        /// <summary>
        /// Creates a <see cref="ScheduledTask"/> and a <see cref="JobInstanceModel"/> using the <paramref name="jobId"/> which is expected to be in a workflow file
        /// </summary>
        Task<ScheduledTask> StartScheduledTaskModelAsync(string jobId, string id, string instanceId);

		/// <summary>
		/// Marks an existing scheduled task, found by instance id, as started.
		/// </summary>
		Task<bool> StartScheduledTaskModelAsync(string instanceId);

		/// <summary>
		/// Pause, complete and abandon return whether the scheduled task was found and updated.
		/// </summary>
		Task<bool> PauseScheduledTaskModelByClientIdAsync(string instanceId);

		Task<bool> CompleteScheduledTaskModelByClientIdAsync(string id);

		Task<bool> AbandonScheduledTaskModelAsync(string jobId, string id);
	}
}
