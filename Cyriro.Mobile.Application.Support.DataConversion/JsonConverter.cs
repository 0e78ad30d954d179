/*
 * Converts between JSON text and typed objects with Newtonsoft.Json, checking the argument before
 * each library call.
 */
using Cyriro.Mobile.Application.Support.Error.Exception;
using Newtonsoft.Json;

namespace Cyriro.Mobile.Application.Support.DataConversion.Json
{
    public class JsonConverter : IDataConverter
    {
        public T Deserialize<T>(string content)
        {
            Throw.IfNullOrEmpty(content, "content");

            // No serializer settings are passed, so Newtonsoft's defaults decide how JSON names
            // map onto T.
            return JsonConvert.DeserializeObject<T>(content);
        }

        public string Serialize<T>(T model)
        {
            Throw.IfNull(model, "model");

            return JsonConvert.SerializeObject(model);
        }
    }
}
