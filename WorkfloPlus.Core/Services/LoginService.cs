/*
 * Handles sign-in against the authentication server. It loads the OpenID and public team
 * configuration, sends password, external-token, demo and device-code requests, and polls
 * device-code sessions. Every login path builds an HttpRequestMessage and hands it to
 * ProcessLoginHttpRequest. That method dispatches the request, stores the returned tokens through
 * IAppState, checks the execute permission, and maps failures and error descriptions to a
 * LoginResponse. The configuration loaders and the device-code calls catch the network and
 * status-code exceptions they expect, log them, and return null or a status value instead of
 * throwing. Sign-out cancels sync and download work before clearing stored values and app state,
 * and small helpers read and write the server URL override and the team name in key/value storage.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Configuration.AppConfig;
using Cyriro.Mobile.Application.Support.Error;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.Downloader;
using Cyriro.Mobile.Components.Http.Connection;
using Cyriro.Mobile.Components.KeyValueStorage;
using Cyriro.Mobile.Components.NetworkConnectivity;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Token;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Http.Response;
using Cyriro.Mobile.Services.Support.Sync;
using Newtonsoft.Json;
using WorkfloPlus.Core.WebApi;
using Xamarin.Essentials;
using Throw = Cyriro.Mobile.Application.Support.Error.Exception.Throw;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Holds only readonly references, so all session state shared between calls lives behind
    /// IAppState, IAppConfig and key/value storage.
    /// </summary>
    public class LoginService : ILoginService
    {
        /// <summary>
        /// The paths begin with '/', so new Uri(base, path) replaces any path already on the base
        /// URI. A team URL whose path is /t/abc still gives a token endpoint at the host root,
        /// /connect/token.
        /// </summary>
        private const string ApiPathAuthToken = "/connect/token";
        private const string OpenIdConfigurationPath = "/.well-known/openid-configuration";
        /// <summary>
        /// {0} is filled with the escaped team name in LoadPublicTeamConfig.
        /// </summary>
        private const string TeamSignInConfigPathFormat = "/api/team/public/{0}";
        /// <summary>
        /// {0} is a session Guid in its default hyphenated form. CreateDeviceCodeSessionForRealwear
        /// POSTs to it to create a session, and GetDeviceCodeSessionStatus GETs the same path to
        /// poll it.
        /// </summary>
        private const string DeviceCodePathFormat = "/api/devicecode/{0}";
        /// <summary>
        /// Read by CheckTokenHasExecutePermissionAsync; the response is deserialized as a map of
        /// permission name to bool.
        /// </summary>
        private const string MyPermissionsPath = "/api/user/permissions";

        /// <summary>
        /// These values are compared exactly against the ErrorDescription of a 500 response in
        /// ParseLoginInternalServerErrorDescription. Any description that matches none of them is
        /// reported as NetworkFailed.
        /// </summary>
        private const string LoginErrorExternalLoginUserHasNoPassword = "no_password";
        private const string LoginErrorTeamDoesNotSupportPasswordLogins = "missing_team_options";
        private const string LoginErrorUserAccountLocked = "user_locked";
        private const string LoginErrorIncorrectCredentials = "missing_user";
        private const string LoginErrorInvalidTeam = "missing_team";

        // This error is specific to unlinked external users
        private const string LoginErrorUnlinkedExternalUser = "CreateUserError,CreateUser:UserAlreadyExists";

        // Used for loading WO Server URL override
        private const string ServerUrlOverrideKey = "ServerUrlOverride";
        
        // Used for loading persisted team name
        private const string TeamNameKey = "TeamName";
        
        // Used reading permissions from server at login
        private const string ExecutePermissionName = "executor";

        /// <summary>
        /// _appConfig is the only dependency with a property assigned by this class:
        /// WorkfloPlusClientId is replaced when a token response carries a ClientId.
        /// </summary>
        private readonly IAppConfig _appConfig;
        private readonly IHttpRequestBuilder _httpRequestBuilder;
        private readonly IHttpRequestDispatcher _httpRequestDispatcher;
        private readonly IHttpResponseMessageProcessor _httpResponseMessageProcessor;
        private readonly IAppState _appState;
        private readonly ILogger _logger;
        private readonly IPlatformSyncQueue _platformSyncQueue;
        /// <summary>
        /// Used only by HasNetworkAccess.
        /// </summary>
        private readonly INetworkConnectivity _networkConnectivity;
        private readonly IKeyValueStorage _keyValueStorage ;
        private readonly IDownloaderComponent _downloaderComponent;
        /// <summary>
        /// Used only for the permissions check after sign-in; every other request goes through
        /// _httpRequestDispatcher.
        /// </summary>
        private readonly IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;

        /// <summary>
        /// Only stores each dependency. Nothing is called here, so construction has no network or
        /// storage side effects.
        /// </summary>
        public LoginService(IAppConfig appConfig, IHttpRequestBuilder httpRequestBuilder, IHttpRequestDispatcher httpRequestDispatcher, IHttpResponseMessageProcessor httpResponseMessageProcessor, IAppState appState, ILogger logger, IPlatformSyncQueue platformSyncQueue, INetworkConnectivity networkConnectivity, IKeyValueStorage keyValueStorage, IDownloaderComponent downloaderComponent, IAuthenticatedApiRequestHandler authenticatedApiRequestHandler)
        {
            _appConfig = appConfig;
            _httpRequestBuilder = httpRequestBuilder;
            _httpRequestDispatcher = httpRequestDispatcher;
            _httpResponseMessageProcessor = httpResponseMessageProcessor;
            _appState = appState;
            _logger = logger;
            _platformSyncQueue = platformSyncQueue;
            _networkConnectivity = networkConnectivity;
            _keyValueStorage = keyValueStorage;
            _downloaderComponent = downloaderComponent;
            _authenticatedApiRequestHandler = authenticatedApiRequestHandler;
        }

        /// <summary>
        /// Attempt to retrieve the OpenId connect configuration from a specified authentication service base URI
        /// </summary>
        /// <param name="authServiceBaseUri"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<OpenIdConfiguration> LoadOpenIdConfigurationFromServer(Uri authServiceBaseUri, CancellationToken cancellationToken)
        {
            // A null base URI throws to the caller before any request is built. Failures after
            // this point are logged and end in a null result.
            Throw.IfNull(authServiceBaseUri, nameof(authServiceBaseUri));
            
            OpenIdConfiguration openIdConfiguration = null;
            
            Uri configUri = new Uri(authServiceBaseUri, OpenIdConfigurationPath);
            
            // The request is built outside the try, so an exception from the builder reaches the
            // caller instead of being logged.
            HttpRequestMessage httpRequestMessage = _httpRequestBuilder.BuildRequest(configUri.ToString(), HttpMethod.Get, includeAcceptJsonHeader: true);
            HttpResponseMessage httpResponseMessage = null;

            try
            {
                // OperationCanceledException from these checks is caught by the general Exception
                // handler below, so a cancelled load returns instead of propagating.
                cancellationToken.ThrowIfCancellationRequested();

                _logger.Info("Loading OpenId configuration from server");
                httpResponseMessage = await _httpRequestDispatcher.ExecuteRequestAsync(httpRequestMessage, cancellationToken);
                
                cancellationToken.ThrowIfCancellationRequested();

                // A null result from the processor is logged as a failure further down but is not
                // thrown.
                openIdConfiguration = await _httpResponseMessageProcessor.ProcessResponseAsync<OpenIdConfiguration>(httpResponseMessage);
                
                // A cancellation detected here still returns the configuration, because it has
                // already been assigned before the catch-all swallows the exception.
                cancellationToken.ThrowIfCancellationRequested();

                // Do some sanity checking on the retrieved configuration
                if (openIdConfiguration != null)
                {
                    // Missing fields only produce warnings, and the configuration is still
                    // returned. LoginWithDemoAccountForRealwearAsync and
                    // CreateDeviceCodeSessionForRealwear later read HMTDemoEndpoint and
                    // HMTRealwearDeviceCodeEntryUrl from it.
                    if (string.IsNullOrWhiteSpace(openIdConfiguration.ServiceBase))
                    {
                        _logger.Warn("OpenId configuration does not contain a value for ServiceBase");
                    }

                    if (string.IsNullOrWhiteSpace(openIdConfiguration.HMTDemoEndpoint))
                    {
                        _logger.Warn("OpenId configuration does not contain a value for HMTDemoEndpoint");
                    }

                    if (string.IsNullOrWhiteSpace(openIdConfiguration.HMTRealwearDeviceCodeEntryUrl))
                    {
                        _logger.Warn("OpenId configuration does not contain a value for HMTRealwearDeviceCodeEntryUrl");
                    }
                }
                else
                {
                    _logger.Error("Failed to load OpenId configuration");
                }
            }
            catch (HttpConnectionException hce)
            {
                _logger.Error("HttpConnectionException loading OpenId Configuration from server", hce);
            }
            catch (WebException we)
            {
                _logger.Error("WebException loading OpenId Configuration from server", we);
            }
            catch (InvalidStatusCodeException isce)
            {
                _logger.Error($"InvalidStatusCodeException loading OpenId Configuration from server HttpCode=[{isce.HttpCode}] ResponseContent=[{isce.Content}]", isce);
            }
            catch (JsonReaderException)
            {
                _logger.Error("JsonReaderException loading OpenId Configuration");
            }
            catch (SocketException)
            {
                _logger.Error("SocketException loading OpenId Configuration");
            }
            catch (Exception e)
            {
                // Catch-all for every other exception, cancellation included. Only the type name
                // and message are logged, not the exception object.
                _logger.Error($"Unknown Exception Thrown loading OpenId Configuration: \n  Type:    {e.GetType().Name}\n  Message: {e.Message}");
            }
            finally
            {
                // Disposing in finally releases the response whether processing succeeded or
                // threw. It is still null if the dispatch itself failed.
                httpResponseMessage?.Dispose();
            }

            return openIdConfiguration;
        }

        /// <summary>
        /// Retrieve public team configuration containing list of OAuth providers
        /// </summary>
        /// <param name="teamName"></param>
        /// <param name="authServiceBaseUri"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<PublicTeamConfig> LoadPublicTeamConfig(string teamName, Uri authServiceBaseUri, CancellationToken cancellationToken)
        {
            // teamName must be non-empty and the base URI non-null; both checks throw to the
            // caller.
            Throw.IfNullOrEmpty(teamName, nameof(teamName));
            Throw.IfNull(authServiceBaseUri, nameof(authServiceBaseUri));
            
            PublicTeamConfig publicTeamConfig = null;

            // The team name is URL-encoded because it becomes a single path segment. For example,
            // "my team" becomes my%20team.
            var url = string.Format(TeamSignInConfigPathFormat, Uri.EscapeDataString(teamName));

            // Escaping keeps characters such as '/' inside one segment. The name a/b becomes a%2Fb
            // instead of adding a path level.
            Uri teamConfigUri = new Uri(authServiceBaseUri, url);

            HttpRequestMessage httpRequestMessage = _httpRequestBuilder.BuildRequest(teamConfigUri.ToString(), HttpMethod.Get, includeAcceptJsonHeader: true);
            HttpResponseMessage httpResponseMessage = null;

            try
            {
                // Only the three exception types below are caught. Cancellation, JSON errors and
                // any other exception propagate to the caller, unlike in LoadOpenIdConfiguration.
                cancellationToken.ThrowIfCancellationRequested();

                _logger.Info($"Loading public team config for teamName=[{teamName}]");
                httpResponseMessage = await _httpRequestDispatcher.ExecuteRequestAsync(httpRequestMessage, cancellationToken);
                
                cancellationToken.ThrowIfCancellationRequested();

                publicTeamConfig = await _httpResponseMessageProcessor.ProcessResponseAsync<PublicTeamConfig>(httpResponseMessage);
                
                cancellationToken.ThrowIfCancellationRequested();

                if (publicTeamConfig == null)
                {
                    _logger.Error("Failed to load public team config");
                }
            }
            catch (HttpConnectionException hce)
            {
                _logger.Error("HttpConnectionException loading public team config from server", hce);
            }
            catch (WebException we)
            {
                _logger.Error("WebException loading public team config from server", we);
            }
            catch (InvalidStatusCodeException isce)
            {
                _logger.Error($"InvalidStatusCodeException loading public team config from server HttpCode=[{isce.HttpCode}] ResponseContent=[{isce.Content}]", isce);
            }
            finally
            {
                httpResponseMessage?.Dispose();
            }
            
            // Null when the processor returned null or one of the caught errors occurred.
            return publicTeamConfig;
        }

        /// <summary>
        /// Log the user in using a traditional username/password combination
        /// </summary>
        /// <param name="authContext"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<LoginResponse> LoginWithUsernamePasswordAsync(AuthenticationContext authContext, string username, string password, CancellationToken cancellationToken)
        {
            // authContext.PublicTeamConfig must be set, because its Name is sent as the team
            // field; only authContext, username and password are checked here.
            Throw.IfNull(authContext, nameof(authContext));
            Throw.IfNullOrEmpty(username, nameof(username));
            Throw.IfNullOrEmpty(password, nameof(password));
            
            // Attempt to use the public team endpoint if it available otherwise fall back to the WO server base URL
            Uri teamUri = string.IsNullOrEmpty(authContext.TeamUrl) ? null : new Uri(authContext.TeamUrl);
            // A null or empty TeamUrl falls back to AuthenticationServiceBaseUri. A non-empty
            // TeamUrl that is not an absolute URI makes new Uri throw to the caller.
            teamUri = teamUri ?? authContext.AuthenticationServiceBaseUri;

            Uri tokenUri = new Uri(teamUri, ApiPathAuthToken);

            // These are the form fields for the password grant. client_id is read from app config,
            // which an earlier token response may have replaced in ProcessLoginHttpRequest.
            var loginFormKeyValues = new[]
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("client_id", _appConfig.WorkfloPlusClientId),
                new KeyValuePair<string, string>("team", authContext.PublicTeamConfig.Name),
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password)
            };

            HttpRequestMessage loginHttpRequestMessage = _httpRequestBuilder.BuildPostRequestWithFormUrlEncodedContent(tokenUri.ToString(), loginFormKeyValues);
            
            // A cancellation here, or in the check after the exchange, throws
            // OperationCanceledException to the caller. ProcessLoginHttpRequest does not catch it
            // either.
            cancellationToken.ThrowIfCancellationRequested();

            LoginResponse result = await ProcessLoginHttpRequest(authContext, loginHttpRequestMessage, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            return result;
        }

        /// <summary>
        /// Log in using an OAuth provider
        /// </summary>
        /// <param name="authContext"></param>
        /// <param name="provider"></param>
        /// <param name="token"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<LoginResponse> LoginWithExternalOAuthTokenAsync(AuthenticationContext authContext, OAuthProvider provider, string token, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));
            Throw.IfNullOrEmpty(token, nameof(token));
            
            // Attempt to use the public team endpoint if it available otherwise fall back to the WO server base URL
            Uri teamUri = string.IsNullOrEmpty(authContext.TeamUrl) ? null : new Uri(authContext.TeamUrl);
            teamUri = teamUri ?? authContext.AuthenticationServiceBaseUri;

            Uri tokenUri = new Uri(teamUri, ApiPathAuthToken);

            // The external grant sends the provider's ToString() text and the external token in
            // place of the username and password fields.
            var loginFormKeyValues = new[]
            {
                new KeyValuePair<string, string>("grant_type", "external"),
                new KeyValuePair<string, string>("client_id", _appConfig.WorkfloPlusClientId),
                new KeyValuePair<string, string>("team", authContext.PublicTeamConfig.Name),
                new KeyValuePair<string, string>("token", token),
                new KeyValuePair<string, string>("provider", provider.ToString())
            };

            HttpRequestMessage loginHttpRequestMessage = _httpRequestBuilder.BuildPostRequestWithFormUrlEncodedContent(tokenUri.ToString(), loginFormKeyValues);
            
            // No cancellation checks surround this call, apart from those inside
            // ProcessLoginHttpRequest.
            var result = await ProcessLoginHttpRequest(authContext, loginHttpRequestMessage, cancellationToken);

            // Convert the IncorrectCredentials result into InvalidExternalLogin result to avoid showing a credentials message for an external login
            if (result == LoginResponse.IncorrectCredentials)
            {
                result = LoginResponse.InvalidExternalLogin;
            }

            // All other results pass through unchanged. A 400 with an unrecognized description or
            // a 401 first becomes IncorrectCredentials, and then InvalidExternalLogin through the
            // conversion above.
            return result;
        }

        /// <summary>
        /// Signs in by POSTing with no form fields to the demo endpoint named in the OpenID
        /// configuration, then treats the response as a token response like the other logins. The
        /// endpoint is used as an absolute URI and is not joined to the team or base URI.
        /// </summary>
        public async Task<LoginResponse> LoginWithDemoAccountForRealwearAsync(AuthenticationContext authContext, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));

            // The null-conditional chain protects only this log line. A null OpenIdConfiguration,
            // or a null or relative HMTDemoEndpoint, still throws from new Uri below, outside any
            // catch.
            _logger.Info($"Signing in with demo account via URI defined in OpenId configuration: HMTDemoEndpoint=[{authContext?.OpenIdConfiguration?.HMTDemoEndpoint}]");
            
            Uri demoUri = new Uri(authContext.OpenIdConfiguration.HMTDemoEndpoint);

            HttpRequestMessage loginHttpRequestMessage = _httpRequestBuilder.BuildRequest(demoUri.ToString(), HttpMethod.Post, includeAcceptJsonHeader: false);
            
            cancellationToken.ThrowIfCancellationRequested();

            LoginResponse result = await ProcessLoginHttpRequest(authContext, loginHttpRequestMessage, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            return result;
        }

        /// <summary>
        /// Creates a device-code session keyed by a Guid generated here. The server's response is
        /// returned with the session id, display URL and parsed expiry attached, or null on any
        /// handled failure. The caller needs the returned SessionId to poll
        /// GetDeviceCodeSessionStatus and to call LoginWithDeviceCodeSession.
        /// </summary>
        public async Task<CreateDeviceCodeResult> CreateDeviceCodeSessionForRealwear(AuthenticationContext authContext, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));

            CreateDeviceCodeResult result = null;
            
            // The same Guid goes into the request path and later into result.SessionId, so the
            // server's session and the returned result refer to one id.
            var sessionId = Guid.NewGuid();
            
            var path = string.Format(DeviceCodePathFormat, sessionId);
            
            // Attempt to use the public team endpoint if it available otherwise fall back to the WO server base URL
            Uri teamUri = string.IsNullOrEmpty(authContext.TeamUrl) ? null : new Uri(authContext.TeamUrl);
            teamUri = teamUri ?? authContext.AuthenticationServiceBaseUri;

            // Session creation uses TeamUrl when it is set, while GetDeviceCodeSessionStatus
            // always polls AuthenticationServiceBaseUri.
            Uri loginUri = new Uri(teamUri, path);
            
            HttpRequestMessage deviceCodeRequest = _httpRequestBuilder.BuildRequest(loginUri.ToString(), HttpMethod.Post, includeAcceptJsonHeader: false);
            
            // This check sits outside the try. None of the catches below handle
            // OperationCanceledException, so every cancellation in this method reaches the caller.
            cancellationToken.ThrowIfCancellationRequested();

            HttpResponseMessage httpResponseMessage = null;

            try
            {
                _logger.Info($"Creating device code for login with sessionId=[{sessionId}]");
                httpResponseMessage = await _httpRequestDispatcher.ExecuteRequestAsync(deviceCodeRequest, cancellationToken);
                
                cancellationToken.ThrowIfCancellationRequested();

                result = await _httpResponseMessageProcessor.ProcessResponseAsync<CreateDeviceCodeResult>(httpResponseMessage);
                
                cancellationToken.ThrowIfCancellationRequested();

                // Sanity check the response contains the token - the rest of the fields are optional
                if (!string.IsNullOrWhiteSpace(result?.Token))
                {
                    result.SessionId = sessionId;
                    
                    // A missing entry URL becomes an empty string, which new Uri rejects with
                    // UriFormatException. That exception is caught below, so the whole call
                    // returns null even though the server issued a token.
                    Uri signInDisplayUrl = new Uri(authContext.OpenIdConfiguration.HMTRealwearDeviceCodeEntryUrl ?? string.Empty);
                    // The scheme is dropped for display. An entry URL with authority host:8080,
                    // path /code and fragment #x becomes host:8080/code#x, with any query kept
                    // after the path.
                    var deviceCodeEntryUrl = $"{signInDisplayUrl.Authority}{signInDisplayUrl.PathAndQuery}{signInDisplayUrl.Fragment}";
                    result.SignInDisplayUrl = deviceCodeEntryUrl;

                    // ExpiresIn arrives as text. "10" sets ExpiryInMinutes to 10; a missing or
                    // non-numeric value leaves ExpiryInMinutes unassigned here.
                    if (int.TryParse(result.ExpiresIn, out var expiryInMinutes))
                    {
                        result.ExpiryInMinutes = expiryInMinutes;
                    }

                    _logger.Info($"Received device code for login, expiryInMinutes=[{result?.ExpiryInMinutes}]");
                }
                else
                {
                    // A null result, or one without a token, counts as failure, and the partly
                    // filled object is discarded.
                    result = null;
                    _logger.Error("Failed to create device code for login - Response did not contain a device code");
                }
            }
            catch (HttpConnectionException hce)
            {
                // Each handled failure resets result to null, so the only non-null return is the
                // success path above.
                result = null;
                _logger.Error("HttpConnectionException creating device code", hce);
            }
            catch (WebException we)
            {
                result = null;
                _logger.Error("WebException creating device code", we);
            }
            catch (InvalidStatusCodeException isce)
            {
                result = null;
                _logger.Error($"InvalidStatusCodeException creating device code HttpCode=[{isce.HttpCode}] ResponseContent=[{isce.Content}]", isce);
            }
            catch (UriFormatException ufe)
            {
                result = null;
                _logger.Error("UriFormatException OpenIdConfiguration HMTRealwearDeviceCodeEntryUrl is empty please check server settings", ufe);
            }
            finally
            {
                httpResponseMessage?.Dispose();
            }
            
            return result;
        }

        /// <summary>
        /// Polls a device-code session once and derives the result from the HTTP status alone; the
        /// response body is never read.
        /// </summary>
        public async Task<DeviceCodeSessionStatusResult> GetDeviceCodeSessionStatus(AuthenticationContext authContext, Guid deviceCodeSessionId, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));
            // An empty Guid throws, so polling needs the SessionId returned by
            // CreateDeviceCodeSessionForRealwear.
            Throw.IfNullOrEmptyGuid(deviceCodeSessionId, nameof(deviceCodeSessionId));
            
            DeviceCodeSessionStatusResult result;

            var path = string.Format(DeviceCodePathFormat, deviceCodeSessionId);

            // This URI always uses AuthenticationServiceBaseUri and ignores TeamUrl.
            Uri loginUri = new Uri(authContext.AuthenticationServiceBaseUri, path);
            
            HttpRequestMessage deviceCodeRequest = _httpRequestBuilder.BuildRequest(loginUri.ToString(), HttpMethod.Get, includeAcceptJsonHeader: false);
            
            cancellationToken.ThrowIfCancellationRequested();
            
            HttpResponseMessage httpResponseMessage = null;

            try
            {
                _logger.Info($"Polling for device code status: sessionId=[{deviceCodeSessionId}]");
                httpResponseMessage = await _httpRequestDispatcher.ExecuteRequestAsync(deviceCodeRequest, cancellationToken);
                
                cancellationToken.ThrowIfCancellationRequested();

                _logger.Info($"Polling for device code status returned {httpResponseMessage.StatusCode} status code");
                // Status codes are compared one by one because 202 and 204 are both success codes
                // with different meanings here. Any other code, including 200, ends as Failed.
                if (httpResponseMessage.StatusCode == HttpStatusCode.Accepted)
                {
                    _logger.Info("Device code has not been input on the server");
                    result = DeviceCodeSessionStatusResult.Pending;
                }
                else if (httpResponseMessage.StatusCode == HttpStatusCode.NoContent)
                {
                    _logger.Info("Device code has been input on the server");
                    result = DeviceCodeSessionStatusResult.Ready;
                }
                else if (httpResponseMessage.StatusCode == HttpStatusCode.Gone)
                {
                    _logger.Info("Device code has expired");
                    result = DeviceCodeSessionStatusResult.Expired;
                }
                else
                {
                    result = DeviceCodeSessionStatusResult.Failed;
                }
            }
            catch (HttpConnectionException hce)
            {
                // Connection-level failures map to NetworkFailed, which is kept apart from Failed,
                // the result for a server reply with an unexpected status. Other exceptions,
                // cancellation included, propagate.
                result = DeviceCodeSessionStatusResult.NetworkFailed;
                _logger.Error("HttpConnectionException getting device code status", hce);
            }
            catch (WebException we)
            {
                result = DeviceCodeSessionStatusResult.NetworkFailed;
                _logger.Error("WebException getting device code status", we);
            }
            finally
            {
                httpResponseMessage?.Dispose();
            }
            
            return result;
        }

        /// <summary>
        /// Exchanges a device-code session id for tokens using the device_code grant. Unlike the
        /// password and external grants, it sends no team field, only client_id and sessionId.
        /// </summary>
        public async Task<LoginResponse> LoginWithDeviceCodeSession(AuthenticationContext authContext, Guid deviceCodeSessionId, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));
            Throw.IfNullOrEmptyGuid(deviceCodeSessionId, nameof(deviceCodeSessionId));
            
            // Attempt to use the public team endpoint if it available otherwise fall back to the WO server base URL
            Uri teamUri = string.IsNullOrEmpty(authContext.TeamUrl) ? null : new Uri(authContext.TeamUrl);
            teamUri = teamUri ?? authContext.AuthenticationServiceBaseUri;

            Uri tokenUri = new Uri(teamUri, ApiPathAuthToken);

            var loginFormKeyValues = new[]
            {
                new KeyValuePair<string, string>("grant_type", "device_code"),
                new KeyValuePair<string, string>("client_id", _appConfig.WorkfloPlusClientId),
                new KeyValuePair<string, string>("sessionId", deviceCodeSessionId.ToString())
            };

            HttpRequestMessage loginHttpRequestMessage = _httpRequestBuilder.BuildPostRequestWithFormUrlEncodedContent(tokenUri.ToString(), loginFormKeyValues);
            
            return await ProcessLoginHttpRequest(authContext, loginHttpRequestMessage, cancellationToken);
        }

        /// <summary>
        /// Resets the app to a non-authenticated state and attempts to to cancel/remove inflight tasks such as downloads/syncs
        /// </summary>
        /// <returns></returns>
        public bool SignOut()
        {
            // Sync and download work is cancelled and dequeued first; stored values and app state
            // are cleared last.
            _logger.Info("Cancelling active sync operations");
            _appState.CancelCurrentSyncOperation();

            _logger.Info("Cancelling active/pending sync jobs");
            _platformSyncQueue.DequeueAllTasks();

            _logger.Info("Cancelling Active Auto Downloads");
            _appState.CancelAutoDownloadOperation();

            _logger.Info("Removing all downloads from platform download queue");
            _downloaderComponent.RemoveAllDownloadsFromQueue();

            _logger.Info("Clearing non-persistent app preferences from key/value storage");
            // SignOut removes no key by name; ServerUrlOverrideKey is removed only by
            // ResetServerUrlOverride.
            _keyValueStorage.ClearObjects();

            _logger.Info("Clearing app state");
            // The method's result is ClearAppState's result, because the earlier steps return
            // nothing.
            return _appState.ClearAppState();
        }

        /// <summary>
        /// Check if the device has network access (air plane mode is enabled possible the only time this will return false)
        /// </summary>
        /// <returns>bool</returns>
        public bool HasNetworkAccess()
        {
            // Any state other than None counts as access, so Unknown, Local and
            // ConstrainedInternet all return true. This says nothing about whether the server can
            // be reached.
            return _networkConnectivity.GetNetworkAccessState() != NetworkAccess.None;
        }
        
        /// <summary>
        /// Get a the custom WO server URL that was typed in when logging in if it has been configured
        /// or null if not set (user has not had to configure the WO Server URL)
        /// /// </summary>
        /// <returns></returns>
        public string GetServerUrlOverride()
        {
            // Checking ContainsKey first makes a missing key return null instead of calling
            // ReadString for it.
            if (!_keyValueStorage.ContainsKey(ServerUrlOverrideKey))
            {
                return null;
            }

            return _keyValueStorage.ReadString(ServerUrlOverrideKey);
        }

        public void SetServerUrlOverride(string customServerUrl)
        {
            _keyValueStorage.SaveString(ServerUrlOverrideKey, customServerUrl, true);
        }

        public string GetTeamName()
        {
            // As with the server URL override, a missing key returns null rather than reading it.
            if (!_keyValueStorage.ContainsKey(TeamNameKey))
            {
                return null;
            }

            return _keyValueStorage.ReadString(TeamNameKey);
        }
        
        public void SetTeamName(string teamName)
        {
            _keyValueStorage.SaveString(TeamNameKey, teamName, true);
        }

        public void ResetServerUrlOverride()
        {
            // Removing the key only when it is present makes repeated resets do nothing.
            if (_keyValueStorage.ContainsKey(ServerUrlOverrideKey))
            {
                _keyValueStorage.RemoveObject(ServerUrlOverrideKey);
            }
        }

        /// <summary>
        /// Shared by every login method. It dispatches the prepared request, deserializes a
        /// TokenModel, decides whether the session may start, and converts each handled failure
        /// into a LoginResponse; cancellation and unhandled exceptions propagate to the caller.
        /// </summary>
        private async Task<LoginResponse> ProcessLoginHttpRequest(AuthenticationContext authContext, HttpRequestMessage httpRequestMessage, CancellationToken cancellationToken)
        {
            // Unknown is returned when the response holds no token, or when the status code is not
            // one of the cases in the switch below.
            var loginResult = LoginResponse.Unknown;

            // Remember logged in user ID before reset so we know whether this is a new session
            var previousUserId = _appState.GetUserId();

            if (previousUserId == null)
            {
                // Clear out all data if we didn't have a user logged in before - never clear this data after sign in or tokens generated after sign in will get clobbered
                // and we won't be able to sign in at all until WO is re-installed (normally last token is preserved to allow auto sign in).
                _appState.ClearAppState();
            }
            
            HttpResponseMessage httpResponseMessage = null;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                _logger.Info("Attempting sign-in");
                httpResponseMessage = await _httpRequestDispatcher.ExecuteRequestAsync(httpRequestMessage, cancellationToken);
                
                cancellationToken.ThrowIfCancellationRequested();

                // An InvalidStatusCodeException from the dispatcher, the processor or the later
                // permissions call is mapped to a LoginResponse by the catch below.
                TokenModel tokenModel = await _httpResponseMessageProcessor.ProcessResponseAsync<TokenModel>(httpResponseMessage);
                
                cancellationToken.ThrowIfCancellationRequested();

                if (tokenModel != null)
                {
                    // Called even when no one was logged in; its result matters only when
                    // previousUserId is non-null.
                    var isSameUser = _appState.ValidateNewSessionToken(tokenModel);

                    // With no previous user, the session starts. If the previous user matches the
                    // token, the session is refreshed. If the user differs, the result is
                    // DifferentUserLoggedIn and app state is left untouched.
                    if (previousUserId == null || isSameUser)
                    {
                        // Update app state with new tokens but during reset clear cached data to remove the possibility of logging in user seeing stale data from previous session
                        await _appState.InitializeAppState(authContext, tokenModel);
                        
                        _logger.Info($"Access token validTo=[{_appState.JwtToken.ValidTo.ToUniversalTime()}]");

                        // A ClientId in the token replaces the configured client id, so later
                        // token requests from this service send it as client_id.
                        if (!string.IsNullOrEmpty(tokenModel.ClientId))
                        {
                            _logger.Info($"Setting WorkfloPlusClientId from Token response ClientId=[{tokenModel.ClientId}]");
                            _appConfig.WorkfloPlusClientId = tokenModel.ClientId;
                        }

                        // A cancellation here throws after app state already holds the new
                        // session.
                        cancellationToken.ThrowIfCancellationRequested();

                        // User has logged in successfully
                        loginResult = LoginResponse.Successful;

                        // Check the token contains permissions to perform execution HTTP calls if there is no valid permissions tokenClaim then return permissions load fail result
                        if (!await CheckTokenHasExecutePermissionAsync(authContext, cancellationToken))
                        {
                            // Successful is overwritten, so a token without the executor
                            // permission never yields a successful login.
                            loginResult = LoginResponse.PermissionsLoadFailed;
                            // The refused session is not kept, or the next user would be refused as a different user
                            _appState.ClearAppState();
                        }
                    }
                    else if (!isSameUser)
                    {
                        // The token is rejected without initializing state, so the previous user's
                        // session stays in place.
                        loginResult = LoginResponse.DifferentUserLoggedIn;
                    }
                }
                else
                {
                    _logger.Error("Sign-in response did not contain an access token");
                }
            }
            catch (HttpConnectionException hce)
            {
                // HttpConnectionException maps to NetworkFailed, while WebException maps to
                // ServerConnectFailed.
                loginResult = LoginResponse.NetworkFailed;
                _logger.Error("HttpConnectionException processing login request", hce);
            }
            catch (WebException we)
            {
                loginResult = LoginResponse.ServerConnectFailed;
                _logger.Error("WebException processing login request", we);
            }
            catch (InvalidStatusCodeException isce)
            {
                // A missing HttpErrorResponse passes null to the parsers, which then return their
                // defaults: IncorrectCredentials for 400 and NetworkFailed for 500.
                switch (isce.HttpCode)
                {
                    // If there are any differences in the way this should be handled in later version then "isce.HttpErrorResponse.Error"
                    // should be checked to determine the error i.e. check for "invalid_grant" and then use "isce.HttpErrorResponse.ErrorDescription" to determine the error code
                    case HttpStatusCode.BadRequest:
                        loginResult = ParseLoginBadRequestErrorDescription(isce.HttpErrorResponse?.ErrorDescription);
                        break;
                    case HttpStatusCode.Unauthorized:
                        loginResult = LoginResponse.IncorrectCredentials;
                        break;
                    case HttpStatusCode.RequestTimeout:
                        loginResult = LoginResponse.ServerFailure;
                        break;
                    case HttpStatusCode.InternalServerError:
                        loginResult = ParseLoginInternalServerErrorDescription(isce.HttpErrorResponse?.ErrorDescription);
                        break;
                    default:
                        loginResult = LoginResponse.Unknown;
                        break;
                }

                // Logged after mapping, so the log line carries the chosen LoginResponse with the
                // raw status code and body.
                _logger.Error($"InvalidStatusCodeException processing login request loginResult=[{loginResult}] HttpCode=[{isce.HttpCode}] ResponseContent=[{isce.Content}]", isce);
            }
            finally
            {
                httpResponseMessage?.Dispose();
            }

            return loginResult;
        }

        /// <summary>
        /// Only one exact description is recognized. Any other 400 description, including null,
        /// stays IncorrectCredentials, which LoginWithExternalOAuthTokenAsync then turns into
        /// InvalidExternalLogin.
        /// </summary>
        private LoginResponse ParseLoginBadRequestErrorDescription(string errorDescription)
        {
            // Default is incorrect credentials
            LoginResponse loginResponse = LoginResponse.IncorrectCredentials;
            
            if (errorDescription == LoginErrorUnlinkedExternalUser)
            {
                // E.g. no Realwear device code session has been associated with the user's email address so return a specific response which we use to show an appropriate dialog
                loginResponse = LoginResponse.UnlinkedExternalUserTryPassword;
            }
            
            return loginResponse;
        }

        /// <summary>
        /// Comparisons use string equality, so they are exact and case-sensitive. Upper-case text
        /// such as USER_LOCKED, or null, falls through every branch and returns NetworkFailed.
        /// </summary>
        private LoginResponse ParseLoginInternalServerErrorDescription(string errorDescription)
        {
            // Default is network failure
            LoginResponse loginResponse = LoginResponse.NetworkFailed;
            
            if (errorDescription == LoginErrorUserAccountLocked)
            {
                loginResponse = LoginResponse.AccountLocked;
            }
            else if (errorDescription == LoginErrorIncorrectCredentials)
            {
                // The description held in LoginErrorIncorrectCredentials maps to NoOAuthBinding,
                // not to IncorrectCredentials.
                loginResponse = LoginResponse.NoOAuthBinding;
            }
            else if (errorDescription == LoginErrorExternalLoginUserHasNoPassword)
            {
                loginResponse = LoginResponse.UserHasNoPasswordTryOauth;
            }
            else if (errorDescription == LoginErrorTeamDoesNotSupportPasswordLogins)
            {
                loginResponse = LoginResponse.TeamAllowsOauth;
            }
            else if (errorDescription == LoginErrorInvalidTeam)
            {
                loginResponse = LoginResponse.InvalidTeam;
            }

            return loginResponse;
        }

        /// <summary>
        /// Fetches the user's permission map through the authenticated request handler and returns
        /// the flag stored under the executor key. ProcessLoginHttpRequest calls it only after
        /// InitializeAppState. Exceptions it raises are handled or propagated by that method's
        /// catches, in the same way as for the login request.
        /// </summary>
        private async Task<bool> CheckTokenHasExecutePermissionAsync(AuthenticationContext authContext, CancellationToken cancellationToken)
        {
            Uri permissionsUri = new Uri(authContext.AuthenticationServiceBaseUri, MyPermissionsPath);
            HttpRequestMessage httpRequestMessage = _httpRequestBuilder.BuildRequest(permissionsUri.ToString(), HttpMethod.Get, includeAcceptJsonHeader: false);
            cancellationToken.ThrowIfCancellationRequested();
            HttpResponseMessage httpResponseMessage = await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(httpRequestMessage, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            var permissionsDictionary = await _httpResponseMessageProcessor.ProcessResponseAsync<Dictionary<string, bool>>(httpResponseMessage);
            cancellationToken.ThrowIfCancellationRequested();

            // {"executor": true} gives true, while {"executor": false} or a map without the key
            // gives false.
            return permissionsDictionary.ContainsKey(ExecutePermissionName) ? permissionsDictionary[ExecutePermissionName] : false;
        }
    }
}
