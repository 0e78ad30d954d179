/*
 * Maps the common step fields between a BaseStep data contract and a JobInstanceStepModel, with
 * one method for each direction.
 */
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
	public interface IBaseStepBuilder
	{
		void PopulateBaseStepFields(
			BaseStep baseStep,
			JobInstanceStepModel jobInstanceStepModel);

		void PopulateFieldsFromBaseStep(
			JobInstanceStepModel jobInstanceStepModel,
			BaseStep baseStep);
	}
}
