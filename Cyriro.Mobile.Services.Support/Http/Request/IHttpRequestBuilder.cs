/*
 * Declares the request builders: a plain request with an optional JSON Accept header, POST and PUT
 * with a JSON body, a form-urlencoded POST, and a request with a multipart body. The multipart
 * body carries one data block with optional form fields and an optional content range. Each method
 * returns a new message and sends nothing.
 */
using System.Collections.Generic;
using System.Net.Http;
using Cyriro.Mobile.Services.Support.Http.Model;

namespace Cyriro.Mobile.Services.Support.Http.Request
{
    public interface IHttpRequestBuilder
    {
        HttpRequestMessage BuildRequest(string url, HttpMethod method, bool includeAcceptJsonHeader);

        HttpRequestMessage BuildPostRequestWithJsonSerializedContent(string url, object content, bool includeAuthToken = false);

        HttpRequestMessage BuildPutRequestWithJsonSerializedContent(string url, object content, bool includeAuthToken = false);

        HttpRequestMessage BuildPostRequestWithFormUrlEncodedContent(string url, KeyValuePair<string, string>[] keyValuePairs);

        HttpRequestMessage BuildRequestWithMultipartFormData(string url, HttpMethod method, byte[] blockData, string boundary,
            ContentRangeHeader contentRange, List<KeyValuePair<string, string>> formData);
    }
}
