using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Settings.DataContracts;

namespace WorkfloPlus.Core.Services
{
	/// <summary>
	/// Settings arrive as one ServerSettingsModel instead of a collection, so each sync returns the
	/// whole set.
	/// </summary>
	public interface ISyncSettingsService
	{
		/// <summary>
		/// Sync down all the settings
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		Task<GetApiResult<ServerSettingsModel>> Sync(CancellationToken cancellationToken);
	}
}
