using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Token;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core
{
    public class AppState : IAppState
    {
        public AuthenticationContext AuthenticationContext { get; private set; }
        public TokenModel AccessToken { get; private set; }
        public JwtSecurityToken JwtToken { get; private set; }

        public bool IsSyncDownloadInProgress
        {
            // A live CancellationTokenSource is the sync lock itself, so this stays true after a
            // cancel until ReleaseSyncDownloadLock nulls the field.
            get { return _syncDownloadCancellationTokenSource != null; }
        }

        public BluetoothDevice ConnectedBluetoothDevice { get; set; }

        public static readonly string ClaimTypeScope = "scope";

        public static readonly string ClaimTypeName = "name";

        public static readonly string ClaimTypeEmail = "email";

        public static readonly string ClaimTypeCyriroTeam = "cyriro.workfloplus.team";

        public static readonly string ClaimTypeClientCyriroTeam = "client_cyriro.workfloplus.team";

        public static readonly string ScopeReadReports = "https://www.workfloplus.com/auth/reports.read";

        public static readonly string ScopeReadJob = "https://www.workfloplus.com/auth/job.read";

        /// <summary>
        /// Each source is non-null only while its lock is held; null means free. Only the holder
        /// should release it.
        /// </summary>
        private CancellationTokenSource _syncDownloadCancellationTokenSource;
        private CancellationTokenSource _autoDownloadCancellationTokenSource;
        private CancellationTokenSource _collectionDownloadCancellationTokenSource;

        private readonly ISecureStorageService _secureStorageService;
        private readonly IAppSettingsService _appSettingsService;

        /// <summary>
        /// Static lock objects guard instance fields, so separate AppState instances still
        /// serialise against each other on the same locks.
        /// </summary>
        private static readonly object _syncTokenCreationLock = new object();
        private static readonly object _autoDownloadTokenCreationLock = new object();
        private static readonly object _collectionDownloadTokenCreationLock = new object();

        public AppState(ISecureStorageService secureStorageService, IAppSettingsService appSettingsService)
        {
            _secureStorageService = secureStorageService;
            _appSettingsService = appSettingsService;
        }

        /// <summary>
        /// Loads the saved authentication context, access token and connected Bluetooth device.
        /// </summary>
        public async Task<bool> Load()
        {
            bool loadSuccess = false;
            var authContext = await _secureStorageService.LoadAuthenticationContext();
            var accessToken = await _secureStorageService.LoadAccessToken();

            // Both items are required; if either is missing the in-memory state is left untouched
            // and false is returned, while the Bluetooth device is still restored.
            if (authContext != null && accessToken != null)
            {
                SetAuthContextAndAccessToken(authContext, accessToken);
                loadSuccess = true;
            }

            ConnectedBluetoothDevice = _appSettingsService.ConnectedBluetoothDevice;

            return loadSuccess;
        }

        /// <summary>
        /// This method will clear all app state. 
        /// We will call this if the user logs out, session is expired, or if any other reason that would want us to clear all global state.
        /// </summary>
        public bool ClearAppState()
        {
            // Cancels before clearing tokens so a running sync sees cancellation; the lock is not
            // released here and stays held until the sync owner calls ReleaseSyncDownloadLock.
            CancelCurrentSyncOperation();

            AccessToken = null;
            AuthenticationContext = null;
            JwtToken = null;

            return _secureStorageService.ClearSecureStorage();
        }

        public async Task InitializeAppState(AuthenticationContext authContext, TokenModel accessToken)
        {
            // Memory is updated before storage, so a failed save leaves the session usable until
            // restart but not restorable by Load.
            SetAuthContextAndAccessToken(authContext, accessToken);
            await _secureStorageService.SaveAuthenticationContext(authContext);
            await _secureStorageService.SaveAccessToken(accessToken);
        }

        /// <summary>
        /// Update access token if we refreshed the current token.
        /// </summary>
        public async Task UpdateAccessToken(TokenModel accessToken)
        {
            // Keeps the existing authentication context and re-decodes JwtToken from the new token
            // so claim lookups match it.
            SetAuthContextAndAccessToken(AuthenticationContext, accessToken);
            await _secureStorageService.SaveAccessToken(accessToken);
        }


        /// <summary>
        /// Returns true if the user has a certain security scope defined in the token. 
        /// </summary>
        public bool HasScope(string value)
        {
            if (JwtToken == null) return false;
            // Each scope is matched as its own claim, ignoring case on both type and value; a
            // single space-separated scope string would not match an individual scope.
            return JwtToken.Claims.Any(x => x.Type.Equals(ClaimTypeScope, StringComparison.InvariantCultureIgnoreCase)
                                         && x.Value.Equals(value, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Look to see if the token has a specific claim.
        /// </summary>
        public bool HasClaim(string type, string value)
        {
            if (JwtToken == null) return false;
            return JwtToken.Claims.Any(x => x.Type.Equals(type, StringComparison.InvariantCultureIgnoreCase)
                                         && x.Value.Equals(value, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Get a claim value given a type or null if its not declared in the token. 
        /// </summary>
        public string GetClaimValue(string type)
        {
            // Returns the first matching claim only, so for repeated claim types later values are
            // ignored; null when no token is loaded.
            return JwtToken?.Claims?.FirstOrDefault(x => x.Type.Equals(type, StringComparison.InvariantCultureIgnoreCase))?.Value;
        }

        /// <summary>
        /// Get the users name or username from the access token.
        /// </summary>
        public string GetNameOrUsername(bool prioritizeUsername = false)
        {
            var name = string.Empty;

            // For example, with prioritizeUsername true, email is tried first and name is the
            // fallback; the result is null when neither claim is present.
            var firstClaimType = prioritizeUsername ? ClaimTypeEmail : ClaimTypeName;
            var secondClaimType = prioritizeUsername ? ClaimTypeName : ClaimTypeEmail;

            name = GetClaimValue(firstClaimType);

            if (string.IsNullOrEmpty(name))
            {
                name = GetClaimValue(secondClaimType);
            }

            return name;
        }

        /// <summary>
        /// Gets the team name to show. Attempts to fetch the client team if present in the token.
        /// </summary>
        public string GetTeamName()
        {
            var teamName = string.Empty;

            // The own-team claim wins; the client team claim is only read when it is absent or
            // empty.
            teamName = GetClaimValue(ClaimTypeCyriroTeam);

            if (string.IsNullOrEmpty(teamName))
            {
                teamName = GetClaimValue(ClaimTypeClientCyriroTeam);
            }

            return teamName;
        }

        /// <summary>
        /// Returns the user id from the sub field. 
        /// </summary>
        public string GetUserId()
        {
            return JwtToken?.Subject;
        }

        /// <summary>
        /// Attempts to get a sync download lock. This will prevent multiple methods of syncing data at the same time
        /// </summary>
        public CancellationTokenSource TryGetSyncDownloadLock()
        {
            // Check and create happen under one lock so two callers can never both get a source; a
            // null return means another operation holds it.
            lock (_syncTokenCreationLock)
            {
                if (_syncDownloadCancellationTokenSource == null)
                {
                    // The caller owns this source and must pass it to ReleaseSyncDownloadLock when
                    // done, even on failure, or every later attempt returns null.
                    return _syncDownloadCancellationTokenSource = new CancellationTokenSource();
                }
            }

            return null;
        }

        /// <summary>
        /// Attempts to get a auto download lock. This will prevent multiple methods of syncing data at the same time
        /// </summary>
        public CancellationTokenSource TryGetAutoDownloadLock()
        {
            lock (_autoDownloadTokenCreationLock)
            {
                if (_autoDownloadCancellationTokenSource == null)
                {
                    return _autoDownloadCancellationTokenSource = new CancellationTokenSource();
                }
            }

            return null;
        }

        /// <summary>
        /// Attempts to get a collections download lock. This will prevent multiple methods of syncing data at the same time
        /// </summary>
        public CancellationTokenSource TryGetCollectionsDownloadLock()
        {
            lock (_collectionDownloadTokenCreationLock)
            {
                if (_collectionDownloadCancellationTokenSource == null)
                {
                    return _collectionDownloadCancellationTokenSource = new CancellationTokenSource();
                }
            }

            return null;
        }

        /// <summary>
        /// Releases the sync download lock, disposes and null's out the current CancellationTokenSource.
        /// </summary>
        public void ReleaseSyncDownloadLock()
        {
            lock (_syncTokenCreationLock)
            {
                // Disposing under the same lock stops a concurrent Cancel call from touching a
                // disposed source.
                _syncDownloadCancellationTokenSource?.Dispose();
                _syncDownloadCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Releases the auto download lock, disposes and null's out the current CancellationTokenSource.
        /// </summary>
        public void ReleaseAutoDownloadLock()
        {
            lock (_autoDownloadTokenCreationLock)
            {
                _autoDownloadCancellationTokenSource?.Dispose();
                _autoDownloadCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Releases the collections download lock, disposes and null's out the current CancellationTokenSource.
        /// </summary>
        public void ReleaseCollectionsDownloadLock()
        {
            lock (_collectionDownloadTokenCreationLock)
            {
                _collectionDownloadCancellationTokenSource?.Dispose();
                _collectionDownloadCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Cancels the current sync download operation by cancelling the token of the current CancellationTokenSource.
        /// </summary>
        public void CancelCurrentSyncOperation()
        {
            lock (_syncTokenCreationLock)
            {
                // Only signals cancellation; the source and lock stay in place until released.
                _syncDownloadCancellationTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Cancels the current auto download operation by cancelling the token of the current CancellationTokenSource.
        /// </summary>
        public void CancelAutoDownloadOperation()
        {
            lock (_autoDownloadTokenCreationLock)
            {
                _autoDownloadCancellationTokenSource?.Cancel();
            }
        }

        public bool ValidateNewSessionToken(TokenModel newAccessToken)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            // ReadJwtToken only decodes and checks no signature or expiry; it throws on a
            // malformed token, and a null argument throws too.
            var decodedToken = tokenHandler.ReadJwtToken(newAccessToken.AccessToken);

            // True only when the new token belongs to the same subject as the current one; with no
            // current token this compares against null.
            return decodedToken.Subject == GetUserId();
        }

        /// <summary>
        /// Fetches the current team URL
        /// </summary>
        public string GetTeamUrl()
        {
            return AuthenticationContext?.TeamUrl;
        }

        private void SetAuthContextAndAccessToken(AuthenticationContext authContext, TokenModel accessToken)
        {
            AuthenticationContext = authContext;
            AccessToken = accessToken;
            // Throws if the access token string cannot be decoded, after the context and token
            // properties were already assigned.
            JwtToken = new JwtSecurityTokenHandler().ReadJwtToken(AccessToken.AccessToken);
        }
    }
}
