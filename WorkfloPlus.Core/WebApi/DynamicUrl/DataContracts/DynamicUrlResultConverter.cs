using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts
{
    /// <summary>
    /// Reads a choice either as an object {"value", "detail"} (names in any case) or as a bare
    /// value, which then becomes Value with no Detail. Writes the object form.
    /// </summary>
    public class DynamicUrlResultConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DynamicUrlChoice);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Keeps date-like texts as written; the reader would otherwise turn them into dates.
            var dateParseHandling = reader.DateParseHandling;
            reader.DateParseHandling = DateParseHandling.None;
            var token = JToken.Load(reader);
            reader.DateParseHandling = dateParseHandling;
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Object:
                    var choice = (JObject)token;
                    return new DynamicUrlChoice
                    {
                        Value = ReadText(choice.GetValue("value", StringComparison.OrdinalIgnoreCase)),
                        Detail = ReadText(choice.GetValue("detail", StringComparison.OrdinalIgnoreCase))
                    };
                case JTokenType.Array:
                    throw new JsonSerializationException($"A dynamic url choice cannot be an array, path '{token.Path}'");
                default:
                    return new DynamicUrlChoice { Value = ReadText(token) };
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var choice = (DynamicUrlChoice)value;
            writer.WriteStartObject();
            writer.WritePropertyName("value");
            writer.WriteValue(choice.Value);
            writer.WritePropertyName("detail");
            writer.WriteValue(choice.Detail);
            writer.WriteEndObject();
        }

        private static string ReadText(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            // Numbers and booleans keep their JSON spelling rather than the current culture's.
            return token.Type == JTokenType.String || token.Type == JTokenType.Date
                ? Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture)
                : token.ToString(Formatting.None);
        }
    }
}
