/*
 * Carries a value and its detail text for one dynamic URL choice, and Json.NET hands reading and
 * writing of the class to the converter named on it.
 */
using Newtonsoft.Json;

namespace WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts
{
    [JsonConverter(typeof(DynamicUrlResultConverter))]
    public class DynamicUrlChoice
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("detail")]
        public string Detail { get; set; }
    }
}
