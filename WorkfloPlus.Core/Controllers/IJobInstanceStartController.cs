using System.Threading.Tasks;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Models.Job;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Interface for starting job instances
	/// </summary>
	public interface IJobInstanceStartController
	{
		/// <summary>
		/// Creates and returns the job instance described by scanned QR data.
		/// </summary>
		Task<JobInstanceModel> StartJobInstanceFromQrCodeAsync(string qrCodeData);

        /// <summary>
        /// Gets the count of stored work summary scheduled job models.
        /// </summary>
        Task<int> GetCountOfScheduledWorkSummaryScheduledJobModels();
	}
}
