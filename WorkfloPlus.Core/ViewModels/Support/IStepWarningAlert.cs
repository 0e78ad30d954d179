/*
 * Host capability that shows a step's warning text in an alert.
 */
namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface IStepWarningAlert : IHostCapability
	{
		void ShowStepWarningAlert(string warningText);
	}
}
