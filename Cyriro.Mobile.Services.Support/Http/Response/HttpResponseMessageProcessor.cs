using System.Net.Http;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.DataConversion;
using Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Services.Support.Http.Parser;
using Newtonsoft.Json;

namespace Cyriro.Mobile.Services.Support.Http.Response
{
    /// <summary>
    /// Turns a 2xx body into T; any other status throws InvalidStatusCodeException with the body
    /// parsed as HttpErrorResponse when it is one. Malformed 2xx JSON throws Newtonsoft's
    /// JsonException (callers catch JsonReaderException).
    /// </summary>
    public class HttpResponseMessageProcessor : IHttpResponseMessageProcessor
    {
        private readonly IDataConverter _dataConverter;
        private readonly IHttpParser _httpParser;

        public HttpResponseMessageProcessor(IDataConverter dataConverter, IHttpParser httpParser)
        {
            _dataConverter = dataConverter;
            _httpParser = httpParser;
        }

        public async Task<T> ProcessResponseAsync<T>(HttpResponseMessage httpResponseMessage)
        {
            Throw.IfNull(httpResponseMessage, nameof(httpResponseMessage));

            var content = httpResponseMessage.Content == null
                ? null
                : await httpResponseMessage.Content.ReadAsStringAsync();

            if (!_httpParser.IsValidResponse(httpResponseMessage))
            {
                throw new InvalidStatusCodeException(httpResponseMessage, ParseErrorResponse(content));
            }

            // An empty 2xx body (e.g. 204) has nothing to convert.
            if (string.IsNullOrWhiteSpace(content))
            {
                return default(T);
            }

            // A string result may come as plain text rather than as a JSON string literal.
            if (typeof(T) == typeof(string) && !content.TrimStart().StartsWith("\""))
            {
                return (T)(object)content;
            }

            return _dataConverter.Deserialize<T>(content);
        }

        private HttpErrorResponse ParseErrorResponse(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return null;
            }

            try
            {
                return _dataConverter.Deserialize<HttpErrorResponse>(content);
            }
            catch (JsonException)
            {
                // Not a JSON error object (e.g. an HTML error page); the raw body stays in Content.
                return null;
            }
        }
    }
}
