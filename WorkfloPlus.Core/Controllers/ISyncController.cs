using System.Threading.Tasks;
using Cyriro.Mobile.Models;
using WorkfloPlus.Core.WebApi;

namespace WorkfloPlus.Core.Controllers
{
	public interface ISyncController
	{
		/// <summary>
		/// syncSettings also pulls user settings in the same pass.
		/// </summary>
		Task<ApiResultStatus> SynchronizeUserDataAsync(bool syncSettings);

		/// <summary>
		/// Cancels the current synchronization operation.
		/// </summary>
		void CancelCurrentSyncOperation();

		/// <summary>
		/// Cancels the current auto download operation.
		/// </summary>
		void CancelAutoDownloadOperation();

		/// <summary>
		/// Synchronizes the job list.
		/// </summary>
		Task<ApiResultStatus> SynchronizeJobListAsync();

		/// <summary>
		/// Synchronizes the job instances.
		/// </summary>
		Task<ApiResultStatus> SynchronizeJobInstancesAsync();
	}
}
