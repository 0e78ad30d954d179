using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Settings.DataContracts;

namespace WorkfloPlus.Core.WebApi.Settings
{
	/// <summary>
	/// Fetches all server settings as one model.
	/// </summary>
	public interface ISettingsWebApi
	{
		/// <summary>
		/// Attempts to get all settings configurations from the server
		/// </summary>
		/// <returns>An <see cref="GetApiResult{T}"/></returns>
		Task<GetApiResult<ServerSettingsModel>> GetSettingsFromServerAsync(CancellationToken cancellationToken);
	}
}
