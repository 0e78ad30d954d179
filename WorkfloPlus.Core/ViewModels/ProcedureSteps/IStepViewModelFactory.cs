/*
 * Builds a step view model from a procedure step together with the job instance context,
 * controllers and listeners it needs.
 */
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using WorkfloPlus.Core.Controllers;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.ViewModels.Support;
using Cyriro.Mobile.Models.Job;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
	public interface IStepViewModelFactory
	{
		/// <summary>
		/// Returns the concrete BaseStepViewModel type rather than the IBaseStepViewModel
		/// interface.
		/// </summary>
		BaseStepViewModel CreateStepViewModel(
			IStepBase step,
			JobInstanceModel jobInstanceModel,
			IJobInstanceController jobInstanceController,
			INextStepListener nextStepListener,
			JobInstanceStepModel jobInstanceStepModel,
			ILinkedBarcodeLoopListener linkedBarcodeLoopListener,
			IAppSettingsController appSettingsController);
	}
}
