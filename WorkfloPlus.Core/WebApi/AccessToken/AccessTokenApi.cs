/*
 * Checks its inputs, posts a form-encoded refresh_token grant to the team's identity host, and
 * parses the reply into a TokenModel. A reply is accepted only when JwtSecurityTokenHandler can
 * read its access token. A refresh or client id the reply leaves out is then copied from the old
 * token, so the caller can store the result as the complete new token state.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Configuration.AppConfig;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Token;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Http.Response;
using Newtonsoft.Json;
using Throw = Cyriro.Mobile.Application.Support.Error.Exception.Throw;

namespace WorkfloPlus.Core.WebApi.AccessToken
{
    /// <summary>
    /// OAuth2 refresh-token grant on the identity server's /connect/token, sent without the
    /// authenticated handler (which calls this while it holds its refresh lock). Returns null when
    /// the server refuses the grant (400/401) or answers with no usable token; connection errors
    /// and other status codes are thrown, so the calling API reports them without ending the
    /// session.
    /// </summary>
    public class AccessTokenApi : IAccessTokenApi
    {
        private const string ApiPathAuthToken = "/connect/token";

        private readonly IAppConfig _appConfig;
        private readonly IHttpRequestBuilder _httpRequestBuilder;
        private readonly IHttpRequestDispatcher _httpRequestDispatcher;
        private readonly IHttpResponseMessageProcessor _httpResponseMessageProcessor;
        private readonly ILogger _logger;

        public AccessTokenApi(IAppConfig appConfig, IHttpRequestBuilder httpRequestBuilder, IHttpRequestDispatcher httpRequestDispatcher,
            IHttpResponseMessageProcessor httpResponseMessageProcessor, ILogger logger)
        {
            _appConfig = appConfig;
            _httpRequestBuilder = httpRequestBuilder;
            _httpRequestDispatcher = httpRequestDispatcher;
            _httpResponseMessageProcessor = httpResponseMessageProcessor;
            _logger = logger;
        }

        public async Task<TokenModel> RefreshAccessToken(AuthenticationContext authContext, TokenModel accessToken, CancellationToken cancellationToken)
        {
            // Null arguments throw instead of returning null, so a null result means only a
            // refused or unusable refresh.
            Throw.IfNull(authContext, nameof(authContext));
            Throw.IfNull(accessToken, nameof(accessToken));

            // With no refresh token no request is sent at all.
            if (string.IsNullOrEmpty(accessToken.RefreshToken))
            {
                _logger.Warn("No refresh token is held, so the access token cannot be refreshed");
                return null;
            }

            // The same token endpoint the sign-in used, and the client the token was issued to.
            var teamUri = string.IsNullOrEmpty(authContext.TeamUrl) ? authContext.AuthenticationServiceBaseUri : new Uri(authContext.TeamUrl);
            // A relative path starting with "/" replaces any path on the base, so a team URL of
            // host/app gives host/connect/token.
            var tokenUri = new Uri(teamUri, ApiPathAuthToken);
            // A token stored without a ClientId falls back to the configured WorkfloPlus client
            // id.
            var clientId = string.IsNullOrEmpty(accessToken.ClientId) ? _appConfig.WorkfloPlusClientId : accessToken.ClientId;

            var formKeyValues = new[]
            {
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("refresh_token", accessToken.RefreshToken)
            };

            var httpRequestMessage = _httpRequestBuilder.BuildPostRequestWithFormUrlEncodedContent(tokenUri.ToString(), formKeyValues);
            TokenModel refreshed;
            try
            {
                using (var httpResponseMessage = await _httpRequestDispatcher.ExecuteRequestAsync(httpRequestMessage, cancellationToken))
                {
                    // A cancellation that arrives after the response returns throws here instead
                    // of parsing. Neither catch handles it, so it reaches the caller, and the
                    // using block still disposes the response.
                    cancellationToken.ThrowIfCancellationRequested();
                    refreshed = await _httpResponseMessageProcessor.ProcessResponseAsync<TokenModel>(httpResponseMessage);
                }
            }
            catch (InvalidStatusCodeException isce) when (isce.HttpCode == HttpStatusCode.BadRequest || isce.HttpCode == HttpStatusCode.Unauthorized)
            {
                // The filter catches only 400 and 401; other InvalidStatusCodeException codes pass
                // through uncaught. The error body may be absent, hence the null-conditional
                // reads.
                _logger.Error($"Token refresh refused HttpCode=[{isce.HttpCode}] Error=[{isce.HttpErrorResponse?.Error}] ErrorDescription=[{isce.HttpErrorResponse?.ErrorDescription}]", isce);
                return null;
            }
            catch (JsonException je)
            {
                // A body that cannot be read as JSON is treated like a refused grant.
                _logger.Error("Token refresh response could not be read", je);
                return null;
            }

            // CanReadToken is false for a null, empty or non-JWT string, so any of these rejects
            // the whole reply.
            if (refreshed == null || !new JwtSecurityTokenHandler().CanReadToken(refreshed.AccessToken))
            {
                _logger.Error("Token refresh response did not contain a readable access token");
                return null;
            }

            // A server that does not rotate refresh tokens omits them; the current one stays valid.
            if (string.IsNullOrEmpty(refreshed.RefreshToken))
            {
                refreshed.RefreshToken = accessToken.RefreshToken;
            }

            // If both client ids are empty, the result keeps an empty ClientId and the next
            // refresh falls back to the configured id again.
            if (string.IsNullOrEmpty(refreshed.ClientId))
            {
                refreshed.ClientId = accessToken.ClientId;
            }

            return refreshed;
        }
    }
}
