/*
 * Writes a synced job instance step model inside a data store transaction supplied by the caller.
 */
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.Services.Support
{
	public interface ISyncJobInstanceStepUpdater
	{
		void UpdateJobInstanceStep(
			JobInstanceStepModel jobInstanceStepModel,
			IDataStoreTransaction transaction);
	}
}
