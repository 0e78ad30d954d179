/*
 * Creates or updates a step's resource record by id inside a data store transaction supplied by
 * the caller.
 */
using System;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.Services.Support
{
	public interface ISyncResourceUpdater
	{
		void CreateOrUpdateResource(
			JobInstanceStepModel jobInstanceStepModel,
			Guid resourceId,
			IDataStoreTransaction transaction);
	}
}
