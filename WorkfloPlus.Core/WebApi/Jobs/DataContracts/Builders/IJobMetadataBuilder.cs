/*
 * Builds a JobMetadata contract from a job instance and its current step model.
 */
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
	public interface IJobMetadataBuilder
	{
		JobMetadata BuildJobMetadata(JobInstanceModel jobInstanceModel, JobInstanceStepModel currentJobInstanceStepModel);

	}
}
