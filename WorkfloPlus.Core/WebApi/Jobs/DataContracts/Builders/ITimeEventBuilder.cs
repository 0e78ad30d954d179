/*
 * Builds time event dictionaries keyed by DateTime, from either a client step model or a BaseStep
 * contract, so each timestamp holds at most one entry.
 */
using System;
using System.Collections.Generic;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using Cyriro.Mobile.Models.TimeEvent;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
	public interface ITimeEventBuilder
	{
		IDictionary<DateTime, TimeEvent> BuildTimeEvents(
			JobInstanceStepModel jobInstanceStepModel);

		IDictionary<DateTime, TimeEventStatus> BuildTimeEvents(
			BaseStep baseStep);
	}
}
