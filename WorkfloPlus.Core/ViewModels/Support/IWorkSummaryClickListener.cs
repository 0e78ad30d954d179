/*
 * Receives the index of the selected work summary item.
 */
namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface IWorkSummaryClickListener
	{
		void WorkSummaryItemSelected(int index);
	}
}
