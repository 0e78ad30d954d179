using System.Threading.Tasks;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Interface for processing logging out
	/// </summary>
	public interface ILogoutController
	{
		/// <summary>
		/// Logouts the user of the app.
		/// </summary>
		/// <returns>True if logout completed successfully</returns>
		Task<bool> LogoutAsync();
	}
}
