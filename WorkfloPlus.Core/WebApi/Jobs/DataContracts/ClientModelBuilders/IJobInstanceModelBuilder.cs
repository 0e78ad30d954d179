/*
 * Turns a server JobModel into a client JobInstanceModel and hands back the current, completed and
 * cancelled step models through out parameters.
 */
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.ClientModelBuilders
{
	public interface IJobInstanceModelBuilder
	{
		JobInstanceModel BuildJobInstanceModel(
			JobModel jobModel,
			out JobInstanceStepModel currentJobInstanceStepModel,
			out JobInstanceStepModel[] completedJobInstanceStepModels,
			out JobInstanceStepModel[] cancelledJobInstanceStepModels);
	}
}
