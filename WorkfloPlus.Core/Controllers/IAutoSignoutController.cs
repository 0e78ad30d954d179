using System.Threading.Tasks;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Controller for managing the auto sign out functionality
	/// </summary>
	public interface IAutoSignoutController
	{
		/// <summary>
		/// Restarts the inactivity countdown, typically after user interaction.
		/// </summary>
		void ResetInactivityTimers();
		/// <summary>
		/// Returns true when the inactivity period had elapsed and sign out was triggered.
		/// </summary>
		Task<bool> AutoSignoutIfInactivityPeriodHasElapsed();
	}
}
