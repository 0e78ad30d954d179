/*
 * Alerts for asset failures: no activity found, an invalid URL, or no asset found.
 */
namespace WorkfloPlus.Core.ViewUtilities
{
	public interface IAssetAlert
	{
		void NoActivityFoundAlert();

		void InvalidUrlAlert();

		void NoAssetFoundAlert();
	}
}
