/*
 * Builds a ReportStep data contract from one job instance step model.
 */
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
	public interface IReportStepBuilder
	{
		ReportStep BuildReportStep(JobInstanceStepModel jobInstanceStepModel);
	}
}
