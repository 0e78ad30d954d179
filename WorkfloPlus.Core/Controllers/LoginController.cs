/*
 * Drives login by choosing which authentication server to talk to and building an
 * AuthenticationContext from that server's OpenID configuration. For teams, the context also
 * carries the server's public team settings. The credential exchanges themselves are handed to the
 * login service, and local state is prepared once a login succeeds. The login methods each take a
 * context, which the two CreateAuthenticationContext methods produce, and HandleSuccessfullLogin
 * does the post-login setup. Most other members pass straight through to app configuration or to
 * the login and team-server-config services, some after argument checks through Throw.
 */
using Cyriro.Mobile.Application.Support.Configuration.AppConfig;
using Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Services.Support.Sync;
using System;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels.Support;
using ILogger = Cyriro.Mobile.Application.Support.Logging.ILogger;

namespace WorkfloPlus.Core.Controllers
{
    public class LoginController : ILoginController
    {
        private readonly IAppConfig _appConfig;
        private readonly ILoginService _loginService;
        private readonly ITeamServerConfigService _teamServerConfigService;
        private readonly ISyncSettingsService _syncSettingsService;
        private readonly IRepositoryInitializerService _repositoryInitializerService;
        private readonly IDataCleanupService _dataCleanupService;
        private readonly IPlatformSyncQueue _platformSyncQueue;
        private readonly ILogger _logger;
        private readonly ITextToSpeechService _textToSpeechService;

        /// <summary>
        /// These read-only properties forward app configuration values on every read, so each read
        /// reflects what the config holds at that moment.
        /// </summary>
        public string GoogleServerClientId => _appConfig.GoogleServerClientId;

        public string DefaultAuthenticationApiBaseUrl => _appConfig.DefaultAuthenticationApiBaseUrl;

        public string MicrosoftClientId => _appConfig.MicrosoftClientId;

        public string Auth0ClientId => _appConfig.Auth0ClientId;

        public string Auth0Domain => _appConfig.Auth0Domain;

        public int HttpRequestCancellationTimeoutInSeconds => _appConfig.HttpRequestCancellationTimeoutInSeconds;

        public bool IsDemoModeEnabled => _appConfig.DemoModeEnabled;

        public LoginController(IAppConfig appConfig, ILoginService loginService,
            ITeamServerConfigService teamServerConfigService, ISyncSettingsService syncSettingsService,
            IRepositoryInitializerService repositoryInitializerService, IDataCleanupService dataCleanupService,
            IPlatformSyncQueue platformSyncQueue, ILogger logger, ITextToSpeechService textToSpeechService)
        {
            _appConfig = appConfig;
            _loginService = loginService;
            _teamServerConfigService = teamServerConfigService;
            _syncSettingsService = syncSettingsService;
            _repositoryInitializerService = repositoryInitializerService;
            _dataCleanupService = dataCleanupService;
            _platformSyncQueue = platformSyncQueue;
            _logger = logger;
            _textToSpeechService = textToSpeechService;
        }

        /// <summary>
        /// Works out the auth server from either a team name or a full URL. It returns null, after
        /// logging, when the OpenID configuration is null or lacks ServiceBase, or when the public
        /// team config comes back null.
        /// </summary>
        public async Task<AuthenticationContext> CreateAuthenticationContextForTeam(string teamName,
            CancellationToken cancellationToken)
        {
            Throw.IfNullOrEmpty(teamName, nameof(teamName));
            AuthenticationContext authContext = null;
            bool isDefaultAuthServiceBaseUri = false;
            // Stays empty unless the input was a URL, and that emptiness later makes the server
            // URL override the TeamUrl.
            string originalTeamNameInput = string.Empty;

            Uri authServiceBaseUri;
            // Input that is a well-formed absolute URI becomes the server address itself, and the
            // team name sent on becomes "default". A plain name such as acme keeps its value, and
            // the server comes from the stored override, falling back to the configured default
            // when the override is null.
            if (Uri.IsWellFormedUriString(teamName, UriKind.Absolute))
            {
                originalTeamNameInput = teamName;
                authServiceBaseUri = new Uri(teamName);
                teamName = "default";
            }
            else
            {
                authServiceBaseUri = new Uri(_loginService.GetServerUrlOverride() ??
                                             _appConfig.DefaultAuthenticationApiBaseUrl);
                // Marks the non-URL path, and it is set even when the override, not the configured
                // default, supplied the address.
                isDefaultAuthServiceBaseUri = true;
            }

            _logger.Info($"Authentication server URI: {authServiceBaseUri}");

            _logger.Info("Loading OpenId configuration from server");
            OpenIdConfiguration openIdConfiguration =
                await _loginService.LoadOpenIdConfigurationFromServer(authServiceBaseUri, cancellationToken);
            // The null-conditional makes a null configuration fail the same way as a missing or
            // empty ServiceBase.
            if (!string.IsNullOrEmpty(openIdConfiguration?.ServiceBase))
            {
                _logger.Info($"Loading public team settings from server teamName=[{teamName}]");
                // When a URL was entered, these are the settings for the team named "default".
                PublicTeamConfig publicTeamConfig =
                    await _loginService.LoadPublicTeamConfig(teamName, authServiceBaseUri, cancellationToken);
                if (publicTeamConfig != null)
                {
                    // TeamUrl holds the URL the user typed, or else the current server URL
                    // override, which may be null when none is set.
                    authContext = new AuthenticationContext()
                    {
                        AuthenticationServiceBaseUri = authServiceBaseUri,
                        IsDefaultAuthServiceBaseUri = isDefaultAuthServiceBaseUri,
                        OpenIdConfiguration = openIdConfiguration,
                        PublicTeamConfig = publicTeamConfig,
                        TeamUrl = string.IsNullOrEmpty(originalTeamNameInput)
                            ? _loginService.GetServerUrlOverride()
                            : originalTeamNameInput
                    };
                }
                else
                {
                    _logger.Error("Failed to load team settings from server");
                }
            }
            else
            {
                _logger.Error("Failed to load OpenId configuration from server or ServiceBase property was missing");
            }

            return authContext;
        }

        public bool HasTeamServerConfigOnExternalStorage()
        {
            return _teamServerConfigService.HasTeamServerConfigOnExternalStorage();
        }

        /// <summary>
        /// Resolves the server the same way as the team path, except that an optional config file
        /// on external storage takes the place of a typed URL. No public team config is loaded
        /// here, so the returned context has no PublicTeamConfig or TeamUrl.
        /// </summary>
        public async Task<AuthenticationContext> CreateAuthenticationContextForRealwear(
            bool readServerConfigFromExternalStorage, CancellationToken cancellationToken)
        {
            AuthenticationContext authContext = null;
            bool isDefaultAuthServiceBaseUri = false;

            // The file is read only when the caller asks for it; otherwise the null sends the code
            // down the override-or-default branch.
            TeamServerConfig teamServerConfigFromExternalStorage = readServerConfigFromExternalStorage
                ? _teamServerConfigService.LoadTeamServerConfigFromExternalStorageIfExists()
                : null;
            Uri authServiceBaseUri;
            // A file that exists but has a blank AuthenticationServerBaseUrl also falls back to
            // the override or the default.
            if (!string.IsNullOrWhiteSpace(teamServerConfigFromExternalStorage?.AuthenticationServerBaseUrl))
            {
                authServiceBaseUri = new Uri(teamServerConfigFromExternalStorage.AuthenticationServerBaseUrl);
                _logger.Info("Using configuration file from external storage");
            }
            else
            {
                authServiceBaseUri = new Uri(_loginService.GetServerUrlOverride() ??
                                             _appConfig.DefaultAuthenticationApiBaseUrl);
                isDefaultAuthServiceBaseUri = true;
            }

            _logger.Info($"Authentication server URI: {authServiceBaseUri}");

            _logger.Info("Loading OpenId configuration from server");
            OpenIdConfiguration openIdConfiguration =
                await _loginService.LoadOpenIdConfigurationFromServer(authServiceBaseUri, cancellationToken);
            if (!string.IsNullOrEmpty(openIdConfiguration?.ServiceBase))
            {
                authContext = new AuthenticationContext()
                {
                    AuthenticationServiceBaseUri = authServiceBaseUri,
                    IsDefaultAuthServiceBaseUri = isDefaultAuthServiceBaseUri,
                    OpenIdConfiguration = openIdConfiguration
                };
            }
            else
            {
                _logger.Error("Failed to load OpenId configuration from server or ServiceBase property was missing");
            }

            return authContext;
        }

        public async Task<LoginResponse> LoginWithUsernamePasswordAsync(AuthenticationContext authContext,
            string username, string password, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));
            Throw.IfNullOrEmpty(username, nameof(username));
            Throw.IfNullOrEmpty(password, nameof(password));
            return await _loginService.LoginWithUsernamePasswordAsync(authContext, username, password, cancellationToken);
        }

        public async Task<LoginResponse> LoginWithExternalOAuthTokenAsync(AuthenticationContext authContext,
            OAuthProvider provider, string token, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));
            Throw.IfNullOrEmpty(token, nameof(token));
            return await _loginService.LoginWithExternalOAuthTokenAsync(authContext, provider, token, cancellationToken);
        }

        /// <summary>
        /// Within this class, only this login path turns text-to-speech on, and only when the demo
        /// login returns Success.
        /// </summary>
        public async Task<LoginResponse> LoginWithDemoAccountForRealwearAsync(AuthenticationContext authContext,
            CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));
            LoginResponse response = await _loginService.LoginWithDemoAccountForRealwearAsync(authContext, cancellationToken);
            if (response == LoginResponse.Success)
            {
                _textToSpeechService.IsTextToSpeechEnabled = true;
            }

            return response;
        }

        /// <summary>
        /// The status and login methods below take a device code session id along with the same
        /// kind of context.
        /// </summary>
        public async Task<CreateDeviceCodeResult> CreateDeviceCodeSessionForRealwear(
            AuthenticationContext authContext, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));
            return await _loginService.CreateDeviceCodeSessionForRealwear(authContext, cancellationToken);
        }

        public async Task<DeviceCodeSessionStatusResult> GetDeviceCodeSessionStatus(
            AuthenticationContext authContext, Guid deviceCodeSessionId, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));
            Throw.IfNullOrEmptyGuid(deviceCodeSessionId, nameof(deviceCodeSessionId));
            return await _loginService.GetDeviceCodeSessionStatus(authContext, deviceCodeSessionId, cancellationToken);
        }

        public async Task<LoginResponse> LoginWithDeviceCodeSession(AuthenticationContext authContext,
            Guid deviceCodeSessionId, CancellationToken cancellationToken)
        {
            Throw.IfNull(authContext, nameof(authContext));
            Throw.IfNullOrEmptyGuid(deviceCodeSessionId, nameof(deviceCodeSessionId));
            return await _loginService.LoginWithDeviceCodeSession(authContext, deviceCodeSessionId, cancellationToken);
        }

        /// <summary>
        /// Post-login setup that returns whether the team settings sync succeeded. A first login,
        /// where isReauthenticating is false, clears local storage and initializes the repositories
        /// before background tasks are queued. A reauthentication keeps the existing data.
        /// </summary>
        public async Task<bool> HandleSuccessfullLogin(bool isReauthenticating, CancellationToken cancellationToken)
        {
            _logger.Info("Login successful, syncing team settings");
            WebApi.GetApiResult<WebApi.Settings.DataContracts.ServerSettingsModel> syncSettingsApiResult =
                await _syncSettingsService.Sync(cancellationToken);

            // Checked after the sync, so a login cancelled by now does not go on to clear storage.
            cancellationToken.ThrowIfCancellationRequested();

            if (!isReauthenticating)
            {
                _logger.Info("Clearing storage");
                // Clearing comes before initialization, so the repositories are initialized after
                // the storage is cleared.
                _dataCleanupService.ClearStorage();
                _logger.Info("Initializing repositories");
                await _repositoryInitializerService.InitializeRepositoriesAsync();
            }

            // A cancel that arrives after the storage reset stops here, which leaves storage
            // cleared but no sync tasks queued.
            cancellationToken.ThrowIfCancellationRequested();

            // The user data refresh and the upload retry services are queued whether or not the
            // settings sync succeeded.
            _logger.Info("Queuing user data sync task");
            _platformSyncQueue.QueueRefreshUserDataSyncTask();

            _platformSyncQueue.QueueJobInstanceUploadSyncQueueRetryService();

            _platformSyncQueue.QueueResourceUploadSyncQueueRetryService();

            _platformSyncQueue.QueueDataUploadSyncQueueRetryService();
            
            // A false result tells the caller that login cannot continue, but the tasks queued
            // above are not withdrawn.
            if (!syncSettingsApiResult.WasSuccessful)
            {
                _logger.Error(
                    $"Team settings sync failed, login will not be able to continue: {syncSettingsApiResult}",
                    syncSettingsApiResult.Exception);
            }

            return syncSettingsApiResult.WasSuccessful;
        }

        public bool HasNetworkAccess()
        {
            return _loginService.HasNetworkAccess();
        }

        /// <summary>
        /// The override read here is also what both context-creation methods use when no URL or
        /// file address is supplied.
        /// </summary>
        public string GetServerUrlOverride()
        {
            return _loginService.GetServerUrlOverride();
        }

        public void SetServerUrlOverride(string customServerUrl)
        {
            _loginService.SetServerUrlOverride(customServerUrl);
        }

        public string GetTeamName()
        {
            return _loginService.GetTeamName();
        }

        public void SetTeamName(string teamName)
        {
            _loginService.SetTeamName(teamName);
        }

        public void ResetServerUrlOverride()
        {
            _loginService.ResetServerUrlOverride();
        }
    }
}
