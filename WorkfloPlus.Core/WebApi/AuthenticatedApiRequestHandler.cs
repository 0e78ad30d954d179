/*
 * Sends an HTTP request with a bearer access token read from shared app state, and refreshes the
 * token first when it has expired or is close to expiry. One static semaphore with a single slot
 * guards every token check and refresh across all handler instances, but the request itself is
 * sent outside that lock. If the server answers Unauthorized, the handler refreshes once, unless
 * another caller has already replaced the token, and then resends the request. A second
 * Unauthorized throws a Forbidden status exception. Other non-success responses are logged with
 * their body and still returned.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Extensions.SecurityToken;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Services.Support.Http.Request;
using WorkfloPlus.Core.WebApi.AccessToken;

namespace WorkfloPlus.Core.WebApi
{
    public class AuthenticatedApiRequestHandler : IAuthenticatedApiRequestHandler
    {
        private readonly IHttpRequestDispatcher _httpRequestDispatcher;
        private readonly IAppState _appState;
        private readonly IAccessTokenApi _accessTokenApi;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// Because the field is static, every instance in the process shares this lock, and a count
        /// of one makes it an exclusive lock that can be held across awaits.
        /// </summary>
        private static readonly SemaphoreSlim _refreshTokenLock = new SemaphoreSlim(1, 1);

        public AuthenticatedApiRequestHandler(
            IHttpRequestDispatcher httpRequestDispatcher,
            IAppState appState,
            IAccessTokenApi accessTokenApi,
            IDateTimeProvider dateTimeProvider,
            ILogger logger)
        {
            _httpRequestDispatcher = httpRequestDispatcher;
            _appState = appState;
            _accessTokenApi = accessTokenApi;
            _dateTimeProvider = dateTimeProvider;
            _logger = logger;
        }

        public async Task<HttpResponseMessage> ExecuteAuthenticatedApiRequest(HttpRequestMessage httpRequestMessage,
            CancellationToken cancellationToken,
            HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseContentRead)
        {
            // The context is read once, before locking, and both possible refresh calls use it.
            var authContext = _appState.AuthenticationContext;
            
            // The lock is held during the check and the refresh, so callers waiting here read the
            // token only after any refresh in progress has stored its result.
            await _refreshTokenLock.WaitAsync();
            Cyriro.Mobile.Models.Token.TokenModel accessToken;
            try
            {
                accessToken = _appState.AccessToken;
                // This is the early refresh. A token that is only nearing expiry can still be sent
                // if the refresh fails.
                if (_appState.JwtToken.IsAccessTokenExpiredOrNearingExpiry(_dateTimeProvider.GetCurrentDateTime()))
                {
                    _logger.Info("Access token has expired or is nearing expiry, attempting token refresh...");
                    _logger.Debug("Refreshing with the current refresh token");
                    var refreshed = await _accessTokenApi.RefreshAccessToken(authContext, accessToken, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // A failed refresh throws only when the current token has really expired;
                    // otherwise the old token is kept and used.
                    if (refreshed is null && _appState.JwtToken.IsAccessTokenExpired(_dateTimeProvider.GetCurrentDateTime()))
                    {
                        _logger.Error("Access token failed to refresh and expired, signing user out");
                        throw new InvalidStatusCodeException(HttpStatusCode.Forbidden);
                    }
                    
                
                    if (refreshed is not null)
                    {
                        _logger.Debug("Received an updated refresh token");
                        accessToken = refreshed;
                        // The new token is stored in shared state before the lock is released, so
                        // the next caller picks it up instead of refreshing again.
                        await _appState.UpdateAccessToken(accessToken);
                        _logger.Info($"Access token refreshed validTo=[{_appState.JwtToken.ValidTo.ToUniversalTime()}]");
                        _logger.Debug("New refresh token stored");
                    }
                }
            }
            finally
            {
                // Releasing the lock in finally keeps a failed or cancelled refresh from leaving
                // it held forever.
                _refreshTokenLock.Release();
            }

            // The header is set and the request sent without the lock, so requests from different
            // callers can run at the same time.
            SetAuthorizationHeaderOnRequest(httpRequestMessage, accessToken);
            var httpResponseMessage = await _httpRequestDispatcher.ExecuteRequestAsync(httpRequestMessage, cancellationToken, httpCompletionOption);
            cancellationToken.ThrowIfCancellationRequested();
        
            if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
            {
                _logger.Info("Authenticated http request returned an Unauthorized status code");
                await _refreshTokenLock.WaitAsync();
                try
                {
                    // If the shared token no longer equals the one this request sent, another
                    // caller refreshed it while this request was in flight, and that newer token
                    // is reused.
                    if (_appState.AccessToken != accessToken)
                    {
                        accessToken = _appState.AccessToken;
                        _logger.Info("Access token has already been updated by another thread, skipping refresh");
                    }
                    else
                    {
                        _logger.Info("Attempting token refresh...");
                        _logger.Debug("Refreshing with the current refresh token");
                        // Unlike the early refresh, any failure here throws, because the server
                        // has already rejected the current token.
                        accessToken = await _accessTokenApi.RefreshAccessToken(authContext, accessToken, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        if (accessToken is null)
                        {
                            _logger.Error("Access token failed to refresh and expired, signing user out");
                            throw new InvalidStatusCodeException(HttpStatusCode.Forbidden);
                        }

                        await _appState.UpdateAccessToken(accessToken);
                        _logger.Info($"Access token refreshed validTo=[{_appState.JwtToken.ValidTo.ToUniversalTime()}]");
                        _logger.Debug("New refresh token stored");
                    }
                }
                finally
                {
                    _refreshTokenLock.Release();
                }
            
                _logger.Info("Retrying request with new access token");
                SetAuthorizationHeaderOnRequest(httpRequestMessage, accessToken);
                // The first response is disposed before the same request message is sent again
                // with its Authorization header replaced.
                httpResponseMessage.Dispose();
                httpResponseMessage = await _httpRequestDispatcher.ExecuteRequestAsync(httpRequestMessage, cancellationToken, httpCompletionOption);
                cancellationToken.ThrowIfCancellationRequested();
            
                // Only one retry is made. A second Unauthorized becomes a Forbidden exception
                // instead of another refresh.
                if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _logger.Error("Authenticated http request returned an Unauthorized status code after token refresh, signing user out");
                    throw new InvalidStatusCodeException(HttpStatusCode.Forbidden);
                }
            }

            // Other non-success statuses are not thrown. They are logged here and returned for the
            // caller to handle.
            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                string? errorContent = null;
                // If reading the body fails, that error is logged and the summary below still
                // prints, with the placeholder for missing content.
                try
                {
                    if (httpResponseMessage.Content != null)
                    {
                        errorContent = await httpResponseMessage.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("API request failed and error reading content", ex);
                }
                
                _logger.Error($"API request failed, {httpRequestMessage.Method} {httpRequestMessage.RequestUri!.PathAndQuery} " +
                              $"returned {httpResponseMessage.StatusCode} status with the following content: " +
                              (string.IsNullOrEmpty(errorContent) ? "[No content returned]" : errorContent));
            }
            
            return httpResponseMessage;
        }

        /// <summary>
        /// Any existing Authorization header is removed first, so the retry sends only the new
        /// bearer token rather than two values.
        /// </summary>
        private void SetAuthorizationHeaderOnRequest(HttpRequestMessage httpRequestMessage, Cyriro.Mobile.Models.Token.TokenModel accessToken)
        {
            if (httpRequestMessage.Headers.Contains("Authorization"))
            {
                httpRequestMessage.Headers.Remove("Authorization");
            }
            
            httpRequestMessage.Headers.Add(
                "Authorization",
                "Bearer " + accessToken.AccessToken);
        }
    }
}
