/*
 * Declares the contract for driving one job instance through its steps. Initialize takes a job
 * instance id, and the properties expose the instance model, the current step and the previous
 * step models. Step navigation and pause take a BaseStepViewModel, while loop navigation takes a
 * FormStepViewModel. Most operations return a Task of bool. Validation, reporting, reassignment
 * and dynamic URL lookup sit alongside navigation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Externals.ProcedureProProxy;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Report;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts;
using WorkfloPlus.Core.WebApi.Settings.DataContracts;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Interface for managing job instances
	/// </summary>
	public interface IJobInstanceController
	{
		JobInstanceModel JobInstanceModel { get; }

		IStepBase CurrentStep { get; }

		IList<JobInstanceStepModel> PreviousStepModels { get; }

		JobInstanceStepModel PreviousStepModel { get; }

		JobInstanceStepModel CurrentStepModel { get; }

        RequirementLevel GoBackRequirement { get; }

        Task<bool> Initialize(Guid jobInstanceId);

		/// <returns>true if this received an update.</returns>
		Task<bool> StartOrResumeJobInstance();

		/// <summary>
		/// Takes the step together with its entered values and value resource ids as two string
		/// arrays, and returns a ProcedureValidationResult rather than a bool.
		/// </summary>
		ProcedureValidationResult ValidateStepValues(IStepBase stepToValidate, string[] values, string[] valueResourceIds);

		Task<bool> NextStep(BaseStepViewModel baseStep, bool isUpdated = false);

		Task<bool> PreviousStep(BaseStepViewModel baseStep);

		Task<bool> Pause(BaseStepViewModel baseStep);

		Task<bool> CompleteJobInstanceAsync();

		Task<bool> AbandonAsync(string abandonReason);

		Task<ViewReportStatus> ViewReportAsync();

		void CancelReportViewing();

		bool CanReportsBeDownloaded();

		/// <summary>
		/// Used to a reassign a job instance to another user
		/// </summary>
		Task<Cyriro.Mobile.Models.WebCallSuccessStatus> AssignJob(Guid jobInstanceId, string userId);

		bool EnableJobNaming { get; }

		bool DisableJobRestart { get; }

		bool RequiresAbandonReason { get; }

		int WorkflowUpdateLapsedTime { get; }

		bool ContainsBarcodeSteps();

		Task NextLoopAsync(FormStepViewModel formStep, bool isUpdated = false);

		Task<bool> PreviousLoopAsync(FormStepViewModel formStep);

		/// <summary>
		/// The result is nullable, so callers must handle the case where no count is returned.
		/// </summary>
		Task<int?> GetTotalLoopIterationsAsync();


		/// <summary>
		/// Deletes the current loop step.
		/// </summary>
		/// <returns><c>true</c>, if current loop step was deleted, <c>false</c> otherwise.</returns>
		Task<bool> DeleteCurrentLoopStepAsync();


		/// <summary>
		/// This is the only member here that takes a cancellation token, and the DynamicUrlResult
		/// comes wrapped in a GetApiResult.
		/// </summary>
		Task<GetApiResult<DynamicUrlResult>> GetDynamicUrlResultsAsync(string dynamicUrl, System.Threading.CancellationToken cancellationToken);
	}
}
