/*
 * Decides whether an HTTP response counts as valid; each implementation sets its own rule.
 */
using System.Net.Http;

namespace Cyriro.Mobile.Services.Support.Http.Parser
{
    public interface IHttpParser
    {
        bool IsValidResponse(HttpResponseMessage httpResponseMessage);
    }
}
