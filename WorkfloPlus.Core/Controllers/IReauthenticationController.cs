/*
 * Exposes a settable flag that tells whether a logout is under way.
 */
namespace WorkfloPlus.Core.Controllers
{
	public interface IReauthenticationController
	{
		bool IsLoggingOut { get; set; }
	}
}
