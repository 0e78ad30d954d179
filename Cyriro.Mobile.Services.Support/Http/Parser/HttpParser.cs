using System.Net.Http;

namespace Cyriro.Mobile.Services.Support.Http.Parser
{
    public class HttpParser : IHttpParser
    {
        /// <summary>
        /// A response is valid when it exists and carries a 2xx status code.
        /// </summary>
        public bool IsValidResponse(HttpResponseMessage httpResponseMessage)
        {
            return httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode;
        }
    }
}
