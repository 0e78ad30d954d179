/*
 * Builds a client JobInstanceStepModel from a server StepModel and the id of the job instance it
 * belongs to.
 */
using System;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.ClientModelBuilders
{
	public interface IJobInstanceStepModelBuilder
	{
		JobInstanceStepModel BuildJobInstanceStepModel(
			StepModel stepModel,
			Guid jobInstanceId);
	}
}
