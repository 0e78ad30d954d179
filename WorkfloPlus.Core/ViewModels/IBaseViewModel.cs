/*
 * Lets the hosting view register its capabilities with a view model.
 */
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels
{
	public interface IBaseViewModel
	{
		void RegisterHostCapability(IHostCapability capabilities);
	}
}
