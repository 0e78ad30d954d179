/*
 * Request body for a change to a scheduled task's status, serialized by Json.NET with camel-case
 * property names and State written as its enum name, not a number.
 */
using Cyriro.Mobile.Models.Scheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace WorkfloPlus.Core.WebApi.Scheduler.DataContracts
{
    public class UpdateTaskStatusRequest
    {
        [JsonProperty("clientJobId")]
        public string ClientJobId { get; set; }

        [JsonProperty("state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ScheduledTaskState State { get; set; }

        [JsonProperty("updated")]
        public DateTime? Updated { get; set; }
    }
}
