/*
 * Builds a SingleStep data contract from one job instance step model.
 */
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
	public interface ISingleStepBuilder
	{
		SingleStep BuildSingleStep(JobInstanceStepModel jobInstanceStepModel);
	}
}
