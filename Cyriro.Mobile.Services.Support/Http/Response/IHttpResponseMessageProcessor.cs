/*
 * Turns an HTTP response into a result of whatever type the caller asks for.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Cyriro.Mobile.Services.Support.Http.Response
{
    public interface IHttpResponseMessageProcessor
    {
        Task<T> ProcessResponseAsync<T>(HttpResponseMessage httpResponseMessage);
    }
}
