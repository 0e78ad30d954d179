/*
 * Request body for changing a scheduled job's state, with an optional update time.
 */
namespace WorkfloPlus.Core.WebApi.Scheduler.DataContracts
{
    using System;
    using Cyriro.Mobile.Models.Scheduler;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class UpdateScheduledJobStatusRequest
    {
        /// <summary>
        /// Serialises the state as its enum member name rather than as its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ScheduledJobState State { get; set; }

        public DateTime? Updated { get; set; }
    }
}
