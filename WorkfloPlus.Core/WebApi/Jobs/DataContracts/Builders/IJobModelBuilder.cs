/*
 * Assembles a server JobModel from a job instance and its current, completed and cancelled step
 * models, the same three step groups that IJobInstanceModelBuilder returns through out parameters.
 */
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
	public interface IJobModelBuilder
	{
		JobModel BuildJobModel(
			JobInstanceModel jobInstanceModel,
			JobInstanceStepModel currentJobInstanceStepModel,
			JobInstanceStepModel[] completedJobInstanceStepModels,
			JobInstanceStepModel[] cancelledJobInstanceStepModels);
	}
}
