/*
 * Converts a step's time events between the stored TimeEventStatus values and the contract
 * TimeEvent values. Both are kept in dictionaries keyed by DateTime, and the keys are copied
 * unchanged. Only Paused and Resumed map, and any other value throws. A null source dictionary
 * gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Models.Steps;
using Cyriro.Mobile.Models.TimeEvent;

namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts.Builders
{
    public class TimeEventBuilder : ITimeEventBuilder
    {
        /// <summary>
        /// Stored to contract. BaseStepBuilder only calls this when there is at least one entry.
        /// </summary>
        public IDictionary<DateTime, TimeEvent> BuildTimeEvents(JobInstanceStepModel jobInstanceStepModel)
        {
            Dictionary<DateTime, TimeEvent> timeEvents = null;
            if (jobInstanceStepModel.TimeEvents != null)
            {
                // The keys come from an existing dictionary, so ToDictionary never meets a
                // duplicate. For example, an entry for 09:00 with Paused becomes 09:00 with
                // TimeEvent.Paused.
                timeEvents = jobInstanceStepModel.TimeEvents.ToDictionary(x => x.Key, x => MapTimeEvent(x.Value));
            }
            return timeEvents;
        }

        /// <summary>
        /// Contract to stored, picked by the parameter type. The lambda's value type picks which
        /// private MapTimeEvent overload runs.
        /// </summary>
        public IDictionary<DateTime, TimeEventStatus> BuildTimeEvents(BaseStep baseStep)
        {
            Dictionary<DateTime, TimeEventStatus> timeEvents = null;
            if (baseStep.TimeEvents != null)
            {
                timeEvents = baseStep.TimeEvents.ToDictionary(x => x.Key, x => MapTimeEvent(x.Value));
            }
            return timeEvents;
        }

        /// <summary>
        /// A status other than Paused or Resumed throws "Server does not support", stopping the
        /// whole conversion.
        /// </summary>
        private TimeEvent MapTimeEvent(TimeEventStatus timeEventStatus)
        {
            switch (timeEventStatus)
            {
                case TimeEventStatus.Paused:
                    return TimeEvent.Paused;
                case TimeEventStatus.Resumed:
                    return TimeEvent.Resumed;
                default:
                    throw new WorkfloPlusException($"Server does not support {timeEventStatus}");
            }
        }

        /// <summary>
        /// A contract event other than Paused or Resumed throws "Client does not support".
        /// </summary>
        private TimeEventStatus MapTimeEvent(TimeEvent timeEvent)
        {
            switch (timeEvent)
            {
                case TimeEvent.Paused:
                    return TimeEventStatus.Paused;
                case TimeEvent.Resumed:
                    return TimeEventStatus.Resumed;
                default:
                    throw new WorkfloPlusException($"Client does not support {timeEvent}");
            }
        }
    }
}
