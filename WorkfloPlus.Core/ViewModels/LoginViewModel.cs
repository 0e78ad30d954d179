/*
 * Drives the sign-in screen: it works out which team or server to authenticate against, reads that
 * team's public configuration to decide which sign-in methods to offer, and runs password,
 * external OAuth, demo and device-code sign-ins through the login controller. Each sign-in and
 * context request follows one pattern: CancellationTokenSetup creates a timeout source, a
 * user-cancel source and a token linked to both, the request runs under the linked token, and a
 * finally block clears the sources down. In most handlers an OperationCanceledException is then
 * classed as a timeout or a user cancel by checking the timeout source. Results reach the view
 * both as return values and as alerts named by the integer ids below. A successful sign-in runs
 * the controller's post-login tasks and then navigates to the landing view.
 */
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Authentication;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.Controllers;

namespace WorkfloPlus.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// These ids are all this class passes to InvokeShowAlert. The 200 to 500 ids come from
        /// local input checks in this class. The 601 to 617 ids come from network checks, timeouts,
        /// team lookups and sign-in results, many of them through HandleFailedLogin.
        /// </summary>
        public const int AlertIdCreateAccount = 1000;
        public const int AlertIdNullOrEmptyTeamName = 200;
        public const int AlertIdNullOrEmptyUsername = 300;
        public const int AlertIdNullOrEmptyPassword = 400;

        public const int AlertIdInvalidTeamName = 500;
        public const int AlertIdGenericFailure = 601;
        public const int AlertIdNetworkFailure = 602;
        public const int AlertIdAccessDenied = 603;
        public const int AlertIdAccessDeniedExternal = 604;
        public const int AlertIdTokenExpired = 605;
        /// <summary>
        /// Chosen by DisplayAlertIfNoNetworkAccess when the target is not the default cloud
        /// authentication service; 607 is the id used for the default service.
        /// </summary>
        public const int AlertIdOnPremissNetworkConnectionUnavailable = 606;
        public const int AlertIdCloudInternetConnectionUnavailable = 607;
        public const int AlertIdLoginRequestTimeout = 608;
        public const int AlertIdTeamDoesntSupportPasswordLogin = 609;
        public const int AlertIdUserAccountLocked = 610;
        public const int AlertIdIncorrectCredentials = 611;
        public const int AlertIdInvalidTeam = 612;
        public const int AlertIdUnlinkedExternalUser = 613;
        public const int AlertIdTeamRequestTimeout = 614;
        public const int AlertIdInvalidTeamNameURL = 615;
        public const int AlertIdReauthenticationSubjectFailure = 616;
        public const int AlertIdNoExecutePermission = 617;

        /// <summary>
        /// Linked source whose token each request here receives. It cancels when either of the two
        /// sources below cancels, and it is null between requests.
        /// </summary>
        private CancellationTokenSource _currentRequestCancellationTokenSource;
        /// <summary>
        /// Cancels on its own after the controller's HTTP timeout, or at once through ForceTimeout.
        /// The catch blocks test this token to tell a timeout from a user cancel.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceTimeout;
        /// <summary>
        /// Cancelled only by CancelCurrentRequest.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceCancel;

        /// <summary>
        /// Passed to the controller's post-login step. It is true after InitializeAsync or
        /// InitializeRealwearAsync is called directly, and false after InitializeAuthAsync.
        /// </summary>
        private bool _isReauthenticating;
        /// <summary>
        /// Auth0 connection from the team config. SetupExtras copies it into Auth0Extras under the
        /// "connection" key when that key is missing.
        /// </summary>
        private string _auth0Connection;

        private readonly ILogger _logger;
        private readonly ILoginController _loginController;
        private readonly IAppState _appState;
        private readonly ILogoutController _logoutController;

        /// <summary>
        /// The analytics and auto-signout dependencies go only to the base class; the rest are kept
        /// for the login flows.
        /// </summary>
        public LoginViewModel(
            ILoginController loginController,
            IAnalytics analytics,
            ILogger logger,
            IAutoSignoutController autoSignoutController,
            IAppState appState,
            ILogoutController logoutController
        ) : base(analytics, autoSignoutController)
        {
            _loginController = loginController;
            _logger = logger;
            _appState = appState;
            _logoutController = logoutController;
        }

        public override string AnalyticsScreenName => "Login";

        public string GoogleServerClientId => _loginController.GoogleServerClientId;
        public string MicrosoftClientId => _loginController.MicrosoftClientId;
        /// <summary>
        /// Built from the client id, so a client id of abc gives the scheme msalabc with the host
        /// auth.
        /// </summary>
        public string MicrosoftRedirectUrl => "msal" + MicrosoftClientId +"://auth";
        /// <summary>
        /// A new array is created on every read, so a caller that changes it cannot affect later
        /// reads.
        /// </summary>
        public string[] MicrosoftScopes => new string[] { "User.Read", "Email" };
        public string Auth0ClientId => _loginController.Auth0ClientId;
        public string Auth0Domain => _loginController.Auth0Domain;

        public bool IsDemoModeEnabled => _loginController.IsDemoModeEnabled;

        /// <summary>
        /// True when the current team config enables Google, Microsoft or Auth0. Local sign-in is
        /// not counted.
        /// </summary>
        public bool ShowExternalSignInOptions
        {
            get { return AllowGoogleSignIn || AllowMicrosoftSignIn || AllowAuth0SignIn; }
        }

        /// <summary>
        /// InvokeShowAlert and HandleTeamNameEntry write these from the team's public config, and
        /// an absent option section leaves its flag false. InitializeRealwearAsync leaves them as
        /// they were.
        /// </summary>
        public bool AllowGoogleSignIn { get; private set; }
        public bool AllowMicrosoftSignIn { get; private set; }
        public bool AllowAuth0SignIn { get; private set; }
        public bool AllowLocalSignIn { get; private set; }
        public string RestrictGoogleSignInToHostedDomain { get; private set; }
        public string CustomAzureTenant { get; private set; }
        public string Auth0ProviderName { get; private set; }
        public IDictionary<string, string> Auth0Extras { get; private set; }
        public string DefaultAuthenticationApiBaseUrl => _loginController.DefaultAuthenticationApiBaseUrl;

        /// <summary>
        /// True while an initialiser is fetching the authentication context. It is cleared on
        /// success and, through RequestAuthenticationContextAsync, when the request throws.
        /// </summary>
        public bool IsInitializing { get; private set; }

        /// <summary>
        /// Context for the team or server currently chosen. Every sign-in and device-code call
        /// passes it to the controller. Password and OAuth sign-in read it without a null check, so
        /// an initialiser or a team entry must have set it first.
        /// </summary>
        public AuthenticationContext AuthenticationContext { get; private set; }

        public string Username => _appState.GetNameOrUsername(true);

        /// <summary>
        /// Returns true if network is available
        /// </summary>
        public bool HasNetworkAccess => _loginController.HasNetworkAccess();

        public override void ResetInactivityTimers()
        {
            // Does nothing on this view
        }

        /// <summary>
        /// Load stored state variables ready for sign in
        /// </summary>
        public async Task InitializeAsync()
        {
            // The busy flags are raised before the token sources exist. They are dropped at the
            // end, or by RequestAuthenticationContextAsync if the request throws.
            IsInitializing = true;
            IsBusy = true;

            CancellationTokenSetup();

            // Server override stored on the device, compared below against the team URL kept in
            // app state.
            var urlFromDevice = GetServerUrlOverride();
            string teamNameOrUrl;

            // if the appState has a stored URL, use it
            if (_appState.GetTeamUrl() != null)
            {
                // When the stored team URL is just the device override, the team name is used
                // instead of the URL; otherwise the stored URL wins. With override X and stored
                // URL X the stored team name is used. With stored URL Y and override X, Y is used.
                if (urlFromDevice == _appState.GetTeamUrl())
                {

                    teamNameOrUrl = _appState.GetTeamName();
                }
                else
                {
                    teamNameOrUrl = _appState.GetTeamUrl();
                }
                // otherwise use the team name
            }
            else
            {
                teamNameOrUrl = _appState.GetTeamName();
            }

            // if we have no new or stored URL, use the default url
            if (string.IsNullOrEmpty(teamNameOrUrl))
            {
                // Falls back to the team name held by the login controller, which
                // HandleTeamNameEntry saves through SetTeamName after a successful lookup.
                teamNameOrUrl = GetTeamName();
            }

            // initialize the auth context from the stored URL, or if there is none the default url
            AuthenticationContext = await RequestAuthenticationContextAsync(token => CreateAuthenticationContextAsync(teamNameOrUrl, token));

            // With no context the null-conditional chain yields null, so each flag below ends up
            // false and each copied value null.
            AllowGoogleSignIn = AuthenticationContext?.PublicTeamConfig.GoogleOptions != null;
            RestrictGoogleSignInToHostedDomain = AuthenticationContext?.PublicTeamConfig.GoogleOptions?.HostedDomain;

            AllowMicrosoftSignIn = AuthenticationContext?.PublicTeamConfig.AzureOptions != null;
            CustomAzureTenant = AuthenticationContext?.PublicTeamConfig.AzureOptions?.CustomTenant;

            AllowAuth0SignIn = AuthenticationContext?.PublicTeamConfig.Auth0Options != null;
            Auth0ProviderName = AuthenticationContext?.PublicTeamConfig.Auth0Options?.DisplayName;
            Auth0Extras = AuthenticationContext?.PublicTeamConfig.Auth0Options?.Extras;
            _auth0Connection = AuthenticationContext?.PublicTeamConfig.Auth0Options?.Connection;
            // Runs whether or not Auth0 is configured, so Auth0Extras is not null after
            // initialisation. Without Auth0 options it holds only a "connection" key with a null
            // value.
            SetupExtras();

            AllowLocalSignIn = AuthenticationContext?.PublicTeamConfig.LocalOptions != null;

            IsInitializing = false;
            IsBusy = false;
            // Sets the flag passed to the post-login step; InitializeAuthAsync sets it back to
            // false once this returns.
            _isReauthenticating = true;
        }

        /// <summary>
        /// If InitializeAsync throws, the line below is never reached and the flag keeps the value
        /// it had before.
        /// </summary>
        public async Task InitializeAuthAsync()
        {
            await InitializeAsync();
            _isReauthenticating = false;
        }

        /// <summary>
        /// Fetches the context through the controller's Realwear path instead of by team name.
        /// Unlike InitializeAsync, it does not refresh the Allow flags or the provider values.
        /// </summary>
        public async Task InitializeRealwearAsync()
        {
            IsInitializing = true;
            IsBusy = true;

            CancellationTokenSetup();

            AuthenticationContext = await RequestAuthenticationContextAsync(token => _loginController.CreateAuthenticationContextForRealwear(true, token));

            IsInitializing = false;
            IsBusy = false;
            _isReauthenticating = true;
        }

        /// <summary>
        /// This method and ForceTimeout do nothing between requests, because cleardown nulls the
        /// sources. Either cancel ends the linked token the running request holds, and the catch
        /// blocks then tell the two apart by the timeout source.
        /// </summary>
        public void CancelCurrentRequest()
        {
            _cancellationTokenSourceCancel?.Cancel();
        }
        public void ForceTimeout()
        {
            _cancellationTokenSourceTimeout?.Cancel();
        }

        /// <summary>
        /// Only raises the create-account alert; the busy flag is set and cleared around that one
        /// synchronous call.
        /// </summary>
        public void HandleCreateAccount()
        {
            IsBusy = true;

            InvokeShowAlert(AlertIdCreateAccount);

            IsBusy = false;
        }

        /// <summary>
        /// Looks up the typed team name or server URL, updates the offered sign-in methods from its
        /// config, and stores the name on success. Blank input, no network, a bad URL, an unknown
        /// team or a timeout give Failure with an alert. A user cancel gives Cancelled with no
        /// alert.
        /// </summary>
        public async Task<HandleTeamNameEntryResponse> HandleTeamNameEntry(string teamName)
        {
            IsBusy = true;
            HandleTeamNameEntryResponse handleTeamNameEntryResponse;

            if (string.IsNullOrWhiteSpace(teamName))
            {
                InvokeShowAlert(AlertIdNullOrEmptyTeamName);
                handleTeamNameEntryResponse = HandleTeamNameEntryResponse.Failure;
            }
            else if (DisplayAlertIfNoNetworkAccess(!Uri.IsWellFormedUriString(teamName, UriKind.Absolute)))
            {
                // For the no-network alert, a plain team name counts as the default cloud service
                // and a full URL as an on-premises server: "acme" gives 607, and an absolute https
                // URL gives 606.
                handleTeamNameEntryResponse = HandleTeamNameEntryResponse.Failure;
            }
            else
            {
                try
                {
                    // Set up inside the outer try so the finally clears the sources on every exit,
                    // including the early return in the inner catch.
                    CancellationTokenSetup();

                    try
                    {
                        // An ArgumentException from the controller is reported with the URL alert,
                        // whatever the entry's form, and returns at once; the outer finally still
                        // runs.
                        AuthenticationContext = await _loginController.CreateAuthenticationContextForTeam(teamName, _currentRequestCancellationTokenSource.Token);
                    }
                    catch (ArgumentException)
                    {
                        InvokeShowAlert(AlertIdInvalidTeamNameURL);
                        handleTeamNameEntryResponse = HandleTeamNameEntryResponse.Failure;
                        IsBusy = false;
                        return handleTeamNameEntryResponse;
                    }

                    if (AuthenticationContext != null)
                    {
                        // Each option section either enables its method and copies its values, or
                        // disables it and clears them, so no value from a previously entered team
                        // survives.
                        if (AuthenticationContext.PublicTeamConfig.GoogleOptions != null)
                        {
                            AllowGoogleSignIn = true;
                            RestrictGoogleSignInToHostedDomain = AuthenticationContext.PublicTeamConfig.GoogleOptions.HostedDomain;
                        }
                        else
                        {
                            AllowGoogleSignIn = false;
                            RestrictGoogleSignInToHostedDomain = null;
                        }

                        if (AuthenticationContext.PublicTeamConfig.AzureOptions != null)
                        {
                            AllowMicrosoftSignIn = true;
                            CustomAzureTenant = AuthenticationContext.PublicTeamConfig.AzureOptions.CustomTenant;
                        }
                        else
                        {
                            AllowMicrosoftSignIn = false;
                            CustomAzureTenant = null;
                        }

                        if (AuthenticationContext.PublicTeamConfig.Auth0Options != null)
                        {
                            AllowAuth0SignIn = true;
                            Auth0ProviderName = AuthenticationContext.PublicTeamConfig.Auth0Options.DisplayName;
                            Auth0Extras = AuthenticationContext.PublicTeamConfig.Auth0Options.Extras;
                            _auth0Connection = AuthenticationContext.PublicTeamConfig.Auth0Options.Connection;
                            // Makes sure the connection key is present in the extras just copied.
                            SetupExtras();
                        }
                        else
                        {
                            AllowAuth0SignIn = false;
                            Auth0ProviderName = null;
                            Auth0Extras = null;
                            _auth0Connection = null;
                        }

                        if (AuthenticationContext.PublicTeamConfig.LocalOptions != null)
                        {
                            AllowLocalSignIn = true;
                        }
                        else
                        {
                            AllowLocalSignIn = false;
                        }
                        // The entry is stored only once a context came back. A failed entry leaves
                        // the stored team name as it was, although AuthenticationContext has
                        // already been overwritten.
                        SetTeamName(teamName);
                        handleTeamNameEntryResponse = HandleTeamNameEntryResponse.Success;
                    }
                    else
                    {
                        // A null context is reported as a bad URL or a bad team name depending on
                        // the entry's form, the same way as a WorkfloPlusException below.
                        if (Uri.IsWellFormedUriString(teamName, UriKind.Absolute))
                        {
                            InvokeShowAlert(AlertIdInvalidTeamNameURL);
                        }
                        else
                        {
                            InvokeShowAlert(AlertIdInvalidTeamName);
                        }
                        handleTeamNameEntryResponse = HandleTeamNameEntryResponse.Failure;
                    }
                }
                catch (OperationCanceledException)
                {
                    // The catch runs before the finally, so the timeout source still exists here;
                    // after cleardown this field is null.
                    if (_cancellationTokenSourceTimeout.Token.IsCancellationRequested)
                    {
                        InvokeShowAlert(AlertIdTeamRequestTimeout);
                        handleTeamNameEntryResponse = HandleTeamNameEntryResponse.Failure;
                    }
                    else
                    {
                        handleTeamNameEntryResponse = HandleTeamNameEntryResponse.Cancelled;
                    }
                }
                catch (Cyriro.Mobile.Application.Support.InternalExceptions.WorkfloPlusException)
                {
                    if (Uri.IsWellFormedUriString(teamName, UriKind.Absolute))
                    {
                        InvokeShowAlert(AlertIdInvalidTeamNameURL);
                        handleTeamNameEntryResponse = HandleTeamNameEntryResponse.Failure;
                    }
                    else
                    {
                        InvokeShowAlert(AlertIdInvalidTeamName);
                        handleTeamNameEntryResponse = HandleTeamNameEntryResponse.Failure;
                    }

                }
                finally
                {
                    CancellationTokenCleardown();
                }
            }

            IsBusy = false;
            return handleTeamNameEntryResponse;
        }

        /// <summary>
        /// Checks for blank fields, then for the network, then signs in and runs the post-login
        /// step.
        /// </summary>
        public async Task<LoginResponse> HandleSignInWithUsernamePassword(string username, string password)
        {
            IsBusy = true;
            var loginResult = LoginResponse.Failure;
            var handleLoginLocallyWithFailure = false;

            _logger.Info("Signing in with username and password");

            // The checks are chained, so with both fields blank only the username alert is shown.
            if (string.IsNullOrWhiteSpace(username))
            {
                InvokeShowAlert(AlertIdNullOrEmptyUsername);
                handleLoginLocallyWithFailure = true;
            }
            else if (string.IsNullOrWhiteSpace(password))
            {
                InvokeShowAlert(AlertIdNullOrEmptyPassword);
                handleLoginLocallyWithFailure = true;
            }

            // This check runs even after a blank-field alert, so with no network the result is
            // NetworkFailure rather than Failure. It reads IsDefaultAuthServiceBaseUri from
            // AuthenticationContext, which must already be set.
            if (DisplayAlertIfNoNetworkAccess(AuthenticationContext.IsDefaultAuthServiceBaseUri))
            {
                loginResult = LoginResponse.NetworkFailure;
            }
            else if (!handleLoginLocallyWithFailure)
            {
                try
                {
                    CancellationTokenSetup();

                    loginResult = await _loginController.LoginWithUsernamePasswordAsync(AuthenticationContext, username, password, _currentRequestCancellationTokenSource.Token);

                    if (loginResult == LoginResponse.Successful)
                    {
                        // The same linked token covers both the sign-in and the post-login tasks,
                        // so one timeout bounds them together.
                        if (!await HandleSuccessfullLogin(_currentRequestCancellationTokenSource.Token))
                        {
                            loginResult = LoginResponse.Failure;
                            // A failed post-login step is reported with the generic failure alert.
                            HandleFailedLogin(loginResult);
                        }
                    }
                    else
                    {
                        _logger.Error($"Sign in with username and password failed loginResult=[{loginResult}]");
                        HandleFailedLogin(loginResult);
                    }
                }
                catch (OperationCanceledException)
                {
                    // A timeout returns NetworkFailure with the timeout alert; a user cancel
                    // returns Cancelled with no alert.
                    if (_cancellationTokenSourceTimeout.Token.IsCancellationRequested)
                    {
                        InvokeShowAlert(AlertIdLoginRequestTimeout);
                        loginResult = LoginResponse.NetworkFailure;
                    }
                    else
                    {
                        loginResult = LoginResponse.Cancelled;
                    }
                }
                finally
                {
                    CancellationTokenCleardown();
                }
            }

            IsBusy = false;
            return loginResult;
        }

        /// <summary>
        /// Signs in with a token already obtained from an external provider. A blank token is
        /// reported with the external access-denied alert and is not sent.
        /// </summary>
        public async Task<LoginResponse> HandleSignInWithExternalOAuthToken(OAuthProvider provider, string token)
        {
            IsBusy = true;
            var loginResult = LoginResponse.Failure;
            var handleLoginLocallyWithFailure = false;

            _logger.Info("Signing in with oauth token");

            if (string.IsNullOrWhiteSpace(token))
            {
                InvokeShowAlert(AlertIdAccessDeniedExternal);
                handleLoginLocallyWithFailure = true;
            }

            if (DisplayAlertIfNoNetworkAccess(AuthenticationContext.IsDefaultAuthServiceBaseUri))
            {
                loginResult = LoginResponse.NetworkFailure;
            }
            else if (!handleLoginLocallyWithFailure)
            {
                try
                {
                    CancellationTokenSetup();

                    loginResult = await _loginController.LoginWithExternalOAuthTokenAsync(AuthenticationContext, provider, token, _currentRequestCancellationTokenSource.Token);

                    if (loginResult == LoginResponse.Successful)
                    {
                        // Here a failed post-login step only changes the result to Failure; no
                        // alert is raised.
                        if (!await HandleSuccessfullLogin(_currentRequestCancellationTokenSource.Token))
                        {
                            loginResult = LoginResponse.Failure;
                        }
                    }
                    else
                    {
                        _logger.Error($"Sign in with oauth token failed loginResult=[{loginResult}]");
                        HandleFailedLogin(loginResult);
                    }

                }
                catch (OperationCanceledException)
                {
                    if (_cancellationTokenSourceTimeout.Token.IsCancellationRequested)
                    {
                        InvokeShowAlert(AlertIdLoginRequestTimeout);
                        loginResult = LoginResponse.NetworkFailure;
                    }
                    else
                    {
                        loginResult = LoginResponse.Cancelled;
                    }
                }
                finally
                {
                    CancellationTokenCleardown();
                }
            }

            IsBusy = false;
            return loginResult;
        }

        /// <summary>
        /// Builds a fresh Realwear context and signs in with the demo account, both under one
        /// linked token.
        /// </summary>
        public async Task<LoginResponse> HandleDemoAccountSignInForRealwear()
        {
            IsBusy = true;
            var loginResult = LoginResponse.Failure;

            _logger.Info("Signing in with demo account");

            // The argument is fixed, so a missing network always gives the cloud alert.
            if (DisplayAlertIfNoNetworkAccess(true))
            {
                loginResult = LoginResponse.NetworkFailure;
            }
            else
            {
                try
                {
                    CancellationTokenSetup();

                    // Replaces the current context, so later calls use this one even if the
                    // sign-in fails.
                    AuthenticationContext = await _loginController.CreateAuthenticationContextForRealwear(false, _currentRequestCancellationTokenSource.Token);

                    // Turns a cancel the controller did not act on into an exception, so it
                    // reaches the catch below instead of carrying on.
                    _currentRequestCancellationTokenSource.Token.ThrowIfCancellationRequested();

                    if (AuthenticationContext != null)
                    {
                        loginResult = await _loginController.LoginWithDemoAccountForRealwearAsync(AuthenticationContext, _currentRequestCancellationTokenSource.Token);
                        _currentRequestCancellationTokenSource.Token.ThrowIfCancellationRequested();
                    }

                    // A null context leaves the result at Failure, which takes the generic alert
                    // path below.
                    if (loginResult == LoginResponse.Successful)
                    {
                        if (!await HandleSuccessfullLogin(_currentRequestCancellationTokenSource.Token))
                        {
                            loginResult = LoginResponse.Failure;
                        }
                    }
                    else
                    {
                        _logger.Error($"Sign in with demo account failed loginResult=[{loginResult}]");
                        HandleFailedLogin(loginResult);
                    }

                }
                catch (OperationCanceledException)
                {
                    if (_cancellationTokenSourceTimeout.Token.IsCancellationRequested)
                    {
                        InvokeShowAlert(AlertIdLoginRequestTimeout);
                        loginResult = LoginResponse.NetworkFailure;
                    }
                    else
                    {
                        loginResult = LoginResponse.Cancelled;
                    }
                }
                finally
                {
                    CancellationTokenCleardown();
                }
            }

            IsBusy = false;
            return loginResult;
        }

        /// <summary>
        /// Starts a device-code sign-in and returns its session data. It returns null on no
        /// network, failure or cancel, and only the no-network and failure cases show an alert.
        /// </summary>
        public async Task<CreateDeviceCodeResult> HandleSignInForRealwear()
        {
            IsBusy = true;
            CreateDeviceCodeResult result = null;

            var hasTeamServerConfigOnExternalStorage = _loginController.HasTeamServerConfigOnExternalStorage();

            // Without a team server config on external storage, the target counts as the default
            // cloud service when the alert is chosen.
            if (DisplayAlertIfNoNetworkAccess(!hasTeamServerConfigOnExternalStorage))
            {
                result = null;
            }
            else
            {
                try
                {
                    _logger.Info("Generating device code for sign in");

                    CancellationTokenSetup();

                    AuthenticationContext = await _loginController.CreateAuthenticationContextForRealwear(true, _currentRequestCancellationTokenSource.Token);

                    _currentRequestCancellationTokenSource.Token.ThrowIfCancellationRequested();

                    if (AuthenticationContext != null)
                    {
                        result = await _loginController.CreateDeviceCodeSessionForRealwear(AuthenticationContext, _currentRequestCancellationTokenSource.Token);
                        _currentRequestCancellationTokenSource.Token.ThrowIfCancellationRequested();
                    }

                    if (result != null)
                    {
                        _logger.Info("Successfully generated device code for sign in");
                    }
                    else
                    {
                        _logger.Error("Failed to generate device code for sign in");
                        HandleFailedLogin(LoginResponse.Failure);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Timeout and user cancel are not told apart here, and neither shows an alert.
                    result = null;
                }
                finally
                {
                    CancellationTokenCleardown();
                }
            }

            IsBusy = false;
            return result;
        }

        /// <summary>
        /// Makes one status request for the session. A timeout or cancel becomes a status value
        /// rather than an alert, and other exceptions pass to the caller after cleardown.
        /// </summary>
        public async Task<DeviceCodeSessionStatusResult> GetDeviceCodeSessionStatus(Guid deviceCodeSessionId)
        {
            IsBusy = true;
            DeviceCodeSessionStatusResult result;

            try
            {
                _logger.Info($"Polling for device code status sessionId=[{deviceCodeSessionId}]");
                CancellationTokenSetup();

                result = await _loginController.GetDeviceCodeSessionStatus(AuthenticationContext, deviceCodeSessionId, _currentRequestCancellationTokenSource.Token);
                _logger.Info($"Polling for device code status returned: {result}");
            }
            catch (OperationCanceledException)
            {
                if (_cancellationTokenSourceTimeout.Token.IsCancellationRequested)
                {
                    result = DeviceCodeSessionStatusResult.Timeout;
                }
                else
                {
                    result = DeviceCodeSessionStatusResult.Cancelled;
                }
            }
            finally
            {
                CancellationTokenCleardown();
            }


            IsBusy = false;
            return result;
        }

        /// <summary>
        /// Signs in with a device-code session, using whatever AuthenticationContext currently
        /// holds, such as the one HandleSignInForRealwear set up.
        /// </summary>
        public async Task<LoginResponse> LoginWithDeviceCodeSession(Guid deviceCodeSessionId)
        {
            IsBusy = true;

            _logger.Info($"Signing in with device code sessionId=[{deviceCodeSessionId}]");

            LoginResponse loginResult;

            try
            {
                CancellationTokenSetup();

                loginResult = await _loginController.LoginWithDeviceCodeSession(AuthenticationContext, deviceCodeSessionId, _currentRequestCancellationTokenSource.Token);
                _currentRequestCancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (loginResult == LoginResponse.Successful)
                {
                    if (!await HandleSuccessfullLogin(_currentRequestCancellationTokenSource.Token))
                    {
                        loginResult = LoginResponse.Failure;
                    }
                }
                else
                {
                    _logger.Error($"Sign in with device code failed loginResult=[{loginResult}]");
                    HandleFailedLogin(loginResult);
                }
            }
            catch (OperationCanceledException)
            {
                if (_cancellationTokenSourceTimeout.Token.IsCancellationRequested)
                {
                    InvokeShowAlert(AlertIdLoginRequestTimeout);
                    loginResult = LoginResponse.NetworkFailure;
                }
                else
                {
                    loginResult = LoginResponse.Cancelled;
                }
            }
            finally
            {
                CancellationTokenCleardown();
            }

            IsBusy = false;
            return loginResult;
        }

        /// <summary>
        /// These five methods forward to the login controller. InitializeAsync compares
        /// GetServerUrlOverride with the stored team URL and falls back to GetTeamName.
        /// </summary>
        public void SetServerUrlOverride(string customServerUrl)
        {
            _loginController.SetServerUrlOverride(customServerUrl);
        }

        public void ResetServerUrlOverride()
        {
            _loginController.ResetServerUrlOverride();
        }

        public string GetServerUrlOverride()
        {
            return _loginController.GetServerUrlOverride();
        }

        public void SetTeamName(string teamName)
        {
            _loginController.SetTeamName(teamName);
        }

        public string GetTeamName()
        {
            return _loginController.GetTeamName();
        }

        /// <summary>
        /// Errors from logout are logged and not rethrown, and the busy flag is cleared on every
        /// path.
        /// </summary>
        public async Task SignOutAsync()
        {
            IsBusy = true;

            try
            {
                await _logoutController.LogoutAsync();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while logging out", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Joins the scheme, Auth0Domain, platform and package name with slashes and ends with
        /// callback. Reauthentication uses its own scheme, so the two callbacks can be told apart.
        /// </summary>
        public string GetAuth0RedirectUri(string packageName, string platform, bool isReauthentication = false)
        {
            if (!isReauthentication)
            {
                return "workfloplusauth://" + Auth0Domain + "/" + platform + "/" + packageName + "/callback";
            }
            else
            {
                return "workfloplusreauth://" + Auth0Domain + "/" + platform + "/" + packageName + "/callback";
            }
        }

        private void CancellationTokenSetup()
        {
            // Each call makes new sources, and the timeout starts counting here, so it spans the
            // whole request that follows, including any post-login step. A controller timeout of
            // 30 seconds cancels the linked token 30 seconds after setup.
            _cancellationTokenSourceTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(_loginController.HttpRequestCancellationTimeoutInSeconds));
            _cancellationTokenSourceCancel = new CancellationTokenSource();
            // The linked token cancels as soon as either the timeout token or the user-cancel
            // token does.
            _currentRequestCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSourceTimeout.Token, _cancellationTokenSourceCancel.Token);
        }

        /// <summary>
        /// Runs an initialisation's context request under the current token sources and always
        /// clears them down; a request that fails or is cancelled also clears the busy flags
        /// before its exception goes on.
        /// </summary>
        private async Task<AuthenticationContext> RequestAuthenticationContextAsync(Func<CancellationToken, Task<AuthenticationContext>> request)
        {
            try
            {
                return await request(_currentRequestCancellationTokenSource.Token);
            }
            catch
            {
                IsInitializing = false;
                IsBusy = false;
                // Rethrowing passes the original exception to the initialiser's caller, so
                // InitializeAsync stops before it sets any of the sign-in flags.
                throw;
            }
            finally
            {
                CancellationTokenCleardown();
            }
        }

        private void CancellationTokenCleardown()
        {
            // The sources are disposed and nulled after every request, so CancelCurrentRequest and
            // ForceTimeout act only while a request is running.
            _currentRequestCancellationTokenSource?.Dispose();
            _currentRequestCancellationTokenSource = null;

            _cancellationTokenSourceTimeout?.Dispose();
            _cancellationTokenSourceTimeout = null;

            _cancellationTokenSourceCancel?.Dispose();
            _cancellationTokenSourceCancel = null;
        }

        /// <summary>
        /// Returns true when there is no network, after showing the cloud or on-premises alert
        /// chosen by the argument. It returns false and shows nothing when connected.
        /// </summary>
        bool DisplayAlertIfNoNetworkAccess(bool isDefaultAuthServiceBaseUri)
        {
            var networkConnectionIsAvailable = _loginController.HasNetworkAccess();

            if (!networkConnectionIsAvailable)
            {
                InvokeShowAlert(isDefaultAuthServiceBaseUri ? AlertIdCloudInternetConnectionUnavailable : AlertIdOnPremissNetworkConnectionUnavailable);
            }

            return !networkConnectionIsAvailable;
        }

        async Task<bool> HandleSuccessfullLogin(CancellationToken cancellationToken)
        {
            _logger.Info("Performing post-login tasks before navigating to landing view");

            // Passes the flag on, and navigation to the landing view happens only if the
            // controller reports success.
            var postLoginTasksSucceeded = await _loginController.HandleSuccessfullLogin(_isReauthenticating, cancellationToken);

            if (postLoginTasksSucceeded)
            {
                _logger.Info("Login complete, navigating to landing view");

                InvokeNavigate<LandingViewModel>(null);
            }
            else
            {
                _logger.Error("Post-login tasks failed, unable to continue to landing view");
            }

            return postLoginTasksSucceeded;
        }

        void HandleFailedLogin(LoginResponse loginResponse)
        {
            _logger.Info($"Login failed with {loginResponse}");

            // Maps each result to one alert. Results without a case, such as Successful or
            // Cancelled, fall to default and show nothing.
            switch (loginResponse)
            {
                case LoginResponse.Failure:
                case LoginResponse.Error:
                    InvokeShowAlert(AlertIdGenericFailure);
                    break;
                case LoginResponse.NetworkFailure:
                    InvokeShowAlert(AlertIdNetworkFailure);
                    break;
                case LoginResponse.AccessDenied:
                    InvokeShowAlert(AlertIdAccessDenied);
                    break;
                case LoginResponse.AccessDeniedExternal:
                    InvokeShowAlert(AlertIdAccessDeniedExternal);
                    break;
                case LoginResponse.LoginRequestTimeout:
                    InvokeShowAlert(AlertIdLoginRequestTimeout);
                    break;
                case LoginResponse.OnlyExternalAuthSupported:
                    InvokeShowAlert(AlertIdTeamDoesntSupportPasswordLogin);
                    break;
                case LoginResponse.UserAccountLocked:
                    InvokeShowAlert(AlertIdUserAccountLocked);
                    break;
                case LoginResponse.UserDoesNotExist:
                // A missing user and wrong credentials share one alert.
                case LoginResponse.InvalidCredentials:
                    InvokeShowAlert(AlertIdIncorrectCredentials);
                    break;
                case LoginResponse.InvalidTeam:
                    InvokeShowAlert(AlertIdInvalidTeam);
                    break;
                case LoginResponse.UnlinkedExternalUser:
                    InvokeShowAlert(AlertIdUnlinkedExternalUser);
                    break;
                case LoginResponse.ReauthenticationSubjectFailure:
                    InvokeShowAlert(AlertIdReauthenticationSubjectFailure);
                    break;
                case LoginResponse.NoExecutePermission:
                    InvokeShowAlert(AlertIdNoExecutePermission);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Thin wrapper used by the request lambda in InitializeAsync.
        /// </summary>
        Task<AuthenticationContext> CreateAuthenticationContextAsync(string teamName, CancellationToken cancellationToken)
        {
            return _loginController.CreateAuthenticationContextForTeam(teamName, cancellationToken);
        }

        /// <summary>
        /// Creates the dictionary if needed and adds the connection only when the key is missing,
        /// so a connection already in the extras wins: extras holding connection a, with
        /// _auth0Connection b, still hold a. Because Auth0Extras refers to the dictionary taken
        /// from the team config, the key is added to that object too.
        /// </summary>
        void SetupExtras()
        {
            if (Auth0Extras == null)
            {
                Auth0Extras = new Dictionary<string, string>();
            }

            if (!Auth0Extras.ContainsKey("connection"))
            {
                Auth0Extras.Add("connection", _auth0Connection);
            }
        }
    }
}
