/*
 * Checks HttpResponseMessageProcessor on both outcomes of a response. A 2xx body is deserialized
 * into TokenModel through the JSON converter. A non-2xx response throws InvalidStatusCodeException
 * carrying the status code and the parsed error body.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.DataConversion.Json;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Models.Token;
using Cyriro.Mobile.Services.Support.Http.Parser;
using Cyriro.Mobile.Services.Support.Http.Response;
using Xunit;

namespace WorkfloPlus.Tests.Support
{
    public class HttpResponseMessageProcessorTests
    {
        private readonly HttpResponseMessageProcessor _processor = new HttpResponseMessageProcessor(new JsonConverter(), new HttpParser());

        [Fact]
        public async Task A_2xx_body_is_parsed_and_a_non_2xx_throws_with_the_error_body()
        {
            // The body uses snake_case field names, so TokenModel's mapping must read access_token
            // and expires_in.
            var ok = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"access_token\":\"abc\",\"expires_in\":300}") };
            var token = await _processor.ProcessResponseAsync<TokenModel>(ok);

            var refused = new HttpResponseMessage(HttpStatusCode.BadRequest)
            {
                Content = new StringContent("{\"error\":\"invalid_grant\",\"error_description\":\"Invalid username or password\"}")
            };
            // The error_description field of the body must end up as ErrorDescription on the
            // exception's HttpErrorResponse.
            var error = await Assert.ThrowsAsync<InvalidStatusCodeException>(() => _processor.ProcessResponseAsync<TokenModel>(refused));

            Assert.Equal("abc", token.AccessToken);
            Assert.Equal(300, token.ExpiresIn);
            Assert.Equal(HttpStatusCode.BadRequest, error.HttpCode);
            Assert.Equal("Invalid username or password", error.HttpErrorResponse.ErrorDescription);
        }
    }
}
