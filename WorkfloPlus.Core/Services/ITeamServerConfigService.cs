/*
 * Checks for, and loads, a team server configuration held on external storage.
 */
namespace WorkfloPlus.Core.Services
{
	public interface ITeamServerConfigService
	{
		Cyriro.Mobile.Models.Authentication.TeamServerConfig LoadTeamServerConfigFromExternalStorageIfExists();

		bool HasTeamServerConfigOnExternalStorage();
	}
}
