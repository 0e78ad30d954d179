/*
 * Turns a url, a method and an optional body into an HttpRequestMessage. BuildRequest creates the
 * bare message and can add the JSON Accept header; every other builder calls it with that header
 * switched on and then attaches its body. The body is either JSON text, form-urlencoded pairs, or
 * a multipart body holding form fields and one binary block. IDataConverter is the only dependency
 * and is used only to serialize JSON content that is not already a string.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Cyriro.Mobile.Application.Support.DataConversion;
using Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Components.Http;
using Cyriro.Mobile.Services.Support.Http.Model;

namespace Cyriro.Mobile.Services.Support.Http.Request
{
    /// <summary>
    /// Builds request messages only; nothing is sent here. The bearer token is not added by the
    /// builder: AuthenticatedApiRequestHandler sets the Authorization header on every request it
    /// sends, so includeAuthToken only states that the request is meant for that handler.
    /// </summary>
    public class HttpRequestBuilder : IHttpRequestBuilder
    {
        /// <summary>
        /// Used as both the part name and its file name, so the block arrives as form field "file"
        /// with filename "file".
        /// </summary>
        private const string MultipartBlockDataName = "file";

        private readonly IDataConverter _dataConverter;

        public HttpRequestBuilder(IDataConverter dataConverter)
        {
            _dataConverter = dataConverter;
        }

        public HttpRequestMessage BuildRequest(string url, HttpMethod method, bool includeAcceptJsonHeader)
        {
            Throw.IfNullOrEmpty(url, nameof(url));
            Throw.IfNull(method, nameof(method));

            // HttpRequestMessage accepts a relative or an absolute url string.
            var httpRequestMessage = new HttpRequestMessage(method, url);
            if (includeAcceptJsonHeader)
            {
                httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(ContentType.ApplicationJson));
            }

            return httpRequestMessage;
        }

        public HttpRequestMessage BuildPostRequestWithJsonSerializedContent(string url, object content, bool includeAuthToken = false)
        {
            return BuildJsonRequest(url, HttpMethod.Post, content);
        }

        public HttpRequestMessage BuildPutRequestWithJsonSerializedContent(string url, object content, bool includeAuthToken = false)
        {
            return BuildJsonRequest(url, HttpMethod.Put, content);
        }

        public HttpRequestMessage BuildPostRequestWithFormUrlEncodedContent(string url, KeyValuePair<string, string>[] keyValuePairs)
        {
            Throw.IfNull(keyValuePairs, nameof(keyValuePairs));

            var httpRequestMessage = BuildRequest(url, HttpMethod.Post, true);
            // Pairs are encoded as key=value joined by &, so ("a","1") and ("b","x y") become
            // a=1&b=x+y.
            httpRequestMessage.Content = new FormUrlEncodedContent(keyValuePairs);
            return httpRequestMessage;
        }

        public HttpRequestMessage BuildRequestWithMultipartFormData(string url, HttpMethod method, byte[] blockData, string boundary,
            ContentRangeHeader contentRange, List<KeyValuePair<string, string>> formData)
        {
            Throw.IfNull(blockData, nameof(blockData));
            Throw.IfNullOrEmpty(boundary, nameof(boundary));

            var multipartContent = new MultipartFormDataContent(boundary);
            if (formData != null)
            {
                foreach (var field in formData)
                {
                    // Null values go out as empty fields, since StringContent needs a non-null
                    // string.
                    multipartContent.Add(new StringContent(field.Value ?? string.Empty), field.Key);
                }
            }

            var blockContent = new ByteArrayContent(blockData);
            // The block is always typed as raw bytes, whatever the uploaded file's own content
            // type.
            blockContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            multipartContent.Add(blockContent, MultipartBlockDataName, MultipartBlockDataName);

            // Content-Range: bytes {start}-{end}/{size}, both ends inclusive.
            if (contentRange != null)
            {
                // The header is set on the whole multipart body, not on the block part; a
                // 1000-byte block starting at byte 2000 of a 5000-byte file needs RangeStart 2000,
                // RangeEnd 2999 and FullSize 5000.
                multipartContent.Headers.ContentRange = new ContentRangeHeaderValue(contentRange.RangeStart, contentRange.RangeEnd, contentRange.FullSize);
            }

            // The message is built only after the body is complete, and it always asks for JSON
            // back.
            var httpRequestMessage = BuildRequest(url, method, true);
            httpRequestMessage.Content = multipartContent;
            return httpRequestMessage;
        }

        /// <summary>
        /// A string is taken as JSON that is already serialized (e.g. PostDataSyncTask.DataModel);
        /// null content sends no body.
        /// </summary>
        private HttpRequestMessage BuildJsonRequest(string url, HttpMethod method, object content)
        {
            var httpRequestMessage = BuildRequest(url, method, true);
            if (content != null)
            {
                // A string such as "{\"a\":1}" is sent unchanged; any other object is serialized
                // by the data converter.
                var json = content as string ?? _dataConverter.Serialize(content);
                // UTF-8 with the JSON media type makes the Content-Type carry a utf-8 charset.
                httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, ContentType.ApplicationJson);
            }

            return httpRequestMessage;
        }
    }
}
