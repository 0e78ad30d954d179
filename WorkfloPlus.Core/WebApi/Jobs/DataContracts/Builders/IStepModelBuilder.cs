using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
	/// <summary>
	/// Converts a local step into a server StepModel.
	/// </summary>
	public interface IStepModelBuilder
	{
        // Build a step model from a job instance step model
        StepModel BuildStepModel(JobInstanceStepModel jobInstanceStepModel);
	}
}
