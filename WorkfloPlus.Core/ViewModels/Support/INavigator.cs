/*
 * Host capability that navigates to a BaseViewModel type, with an optional argument that defaults
 * to null.
 */
namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface INavigator : IHostCapability
	{
		void Navigate<T>(object navigationObject = null)
			where T : BaseViewModel;
	}
}
