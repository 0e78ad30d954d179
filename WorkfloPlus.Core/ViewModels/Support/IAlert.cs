/*
 * Host capability that shows an alert chosen by an integer id.
 */
namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface IAlert : IHostCapability
	{
		void ShowAlert(int id);
	}
}
