/*
 * Signs a user in without contacting any server. It builds a local token for app state and answers
 * configuration and device-code calls with fixed values. Login, device-code login and network
 * checks each read a JSON file under TestData if one exists, and its value overrides the answer
 * the method would otherwise give. When Scope.json exists, its string is added to each generated
 * token as a scope claim. The server URL override is held in memory and falls back to
 * ServiceBaseUri when unset or reset.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.DataConversion;
using Cyriro.Mobile.Application.Support.PathProvider;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Token;
using Cyriro.Mobile.Services.Support.Sync;
using Microsoft.IdentityModel.Tokens;
using WorkfloPlus.Core.Repositories;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Collections;

namespace WorkfloPlus.Core.Services
{
    [ExcludeFromCodeCoverage]
    public class StubLoginService : ILoginService
    {
        /// <summary>
        /// Passwords matched exactly in LoginWithUsernamePasswordAsync to pick a failure result;
        /// any other password, including null, logs in successfully.
        /// </summary>
        private const string AccessDeniedPassword = "001";
        private const string NetworkFailurePassword = "008";
        private const string GenericFailurePassword = "010";
        private const string ServiceBaseUri = "https://bdd-test-service-base.example";
        private const string TeamName = "Test Team";
        private const string TokenType = "Bearer";
        private const int ExpiresIn = 3600;
        private const string DefaultUsername = "Automated User";
        private const string DefaultEmail = "TestUser@testing.example";
        private const string DefaultTeamName = "Automated Testing";
        /// <summary>
        /// Relative names passed to the path provider; each file is optional and is read again on
        /// every call, so changing it takes effect without rebuilding this service.
        /// </summary>
        private const string ScopeFileName = "TestData/Scope.json";
        private const string LoginResponseFilePath = "TestData/LoginResponse.json";
        private const string NetworkResponseFilePath = "TestData/NetworkResponse.json";
        private const string ClaimTypeTeam = "cyriro.workfloplus.team";
        private const string ClaimTypeScope = "scope";

        /// <summary>
        /// Null means no override is set; GetServerUrlOverride then returns ServiceBaseUri.
        /// </summary>
        private string _serverUrlOverride;
        private readonly IAppState _appState;
        private readonly IPlatformSyncQueue _platformSyncQueue;
        private readonly IStorageProvider<string> _storageProvider;
        private readonly IPathProvider _pathProvider;
        private readonly IDataConverter _dataConverter;

        public StubLoginService(IAppState appState, IPlatformSyncQueue platformSyncQueue, IStorageProvider<string> storageProvider, IPathProvider pathProvider, IDataConverter dataConverter)
        {
            _appState = appState;
            _platformSyncQueue = platformSyncQueue;
            _storageProvider = storageProvider;
            _pathProvider = pathProvider;
            _dataConverter = dataConverter;
        }

        /// <summary>
        /// Ignores the given URI and always reports ServiceBaseUri as the service base.
        /// </summary>
        public Task<OpenIdConfiguration> LoadOpenIdConfigurationFromServer(Uri authServiceBaseUri, CancellationToken cancellationToken)
        {
            return Task.FromResult(new OpenIdConfiguration
            {
                ServiceBase = ServiceBaseUri
            });
        }

        /// <summary>
        /// Returns the same team config whatever team name is passed: a null Google hosted domain
        /// and default local options.
        /// </summary>
        public Task<PublicTeamConfig> LoadPublicTeamConfig(string teamName, Uri authServiceBaseUri, CancellationToken cancellationToken)
        {
            return Task.FromResult(new PublicTeamConfig
            {
                Name = TeamName,
                GoogleOptions = new GoogleOptions { HostedDomain = null },
                LocalOptions = new LocalOptions()
            });
        }

        /// <summary>
        /// The password alone decides the outcome; the username is ignored. For example, passing
        /// GenericFailurePassword yields GenericFailure without touching app state, while any other
        /// password initialises app state with a fresh token first.
        /// </summary>
        public async Task<LoginResponse> LoginWithUsernamePasswordAsync(AuthenticationContext authContext, string username, string password, CancellationToken cancellationToken)
        {
            LoginResponse expectedResponse;

            switch (password)
            {
                case AccessDeniedPassword:
                    expectedResponse = LoginResponse.AccessDenied;
                    break;
                case NetworkFailurePassword:
                    expectedResponse = LoginResponse.NetworkFailure;
                    break;
                case GenericFailurePassword:
                    expectedResponse = LoginResponse.GenericFailure;
                    break;
                default:
                    // App state is initialised only on the success path, so the failure passwords
                    // leave any previous state untouched.
                    await _appState.InitializeAppState(authContext, GenerateValidToken());
                    expectedResponse = LoginResponse.Success;
                    break;
            }
            // A LoginResponse.json file wins over the password-based result, even after app state
            // was initialised in the default case.
            return GetDeserializedLoginResponse() ?? await Task.FromResult(expectedResponse);


        }

        /// <summary>
        /// The provider and token are not checked; every call initialises app state and succeeds.
        /// </summary>
        public async Task<LoginResponse> LoginWithExternalOAuthTokenAsync(AuthenticationContext authContext, OAuthProvider provider, string token, CancellationToken cancellationToken)
        {
            await _appState.InitializeAppState(authContext, GenerateValidToken());
            return LoginResponse.Success;
        }

        public async Task<LoginResponse> LoginWithDemoAccountForRealwearAsync(AuthenticationContext authContext, CancellationToken cancellationToken)
        {
            await _appState.InitializeAppState(authContext, GenerateValidToken());
            return LoginResponse.Success;
        }

        /// <summary>
        /// Each call gets a new session id, but the other fields are fixed; ExpiryInMinutes reuses
        /// the ExpiresIn constant.
        /// </summary>
        public Task<CreateDeviceCodeResult> CreateDeviceCodeSessionForRealwear(AuthenticationContext authContext, CancellationToken cancellationToken)
        {
            return Task.FromResult(new CreateDeviceCodeResult
            {
                SessionId = Guid.NewGuid(),
                ExpiryInMinutes = ExpiresIn,
                ExpiresIn = "9999-12-31 23:59:59",
                Token = "415821",
                SignInDisplayUrl = "dashboard.example/realwear"
            });
        }

        /// <summary>
        /// Reports every session as authorised at once, so a polling caller can move straight to
        /// LoginWithDeviceCodeSession.
        /// </summary>
        public Task<DeviceCodeSessionStatusResult> GetDeviceCodeSessionStatus(AuthenticationContext authContext, Guid deviceCodeSessionId, CancellationToken cancellationToken)
        {
            return Task.FromResult(DeviceCodeSessionStatusResult.Authorized);
        }

        /// <summary>
        /// Unlike the password path, app state is initialised before the file override is checked,
        /// so a failure read from LoginResponse.json still leaves the user's state initialised.
        /// </summary>
        public async Task<LoginResponse> LoginWithDeviceCodeSession(AuthenticationContext authContext, Guid deviceCodeSessionId, CancellationToken cancellationToken)
        {
            await _appState.InitializeAppState(authContext, GenerateValidToken());
            return GetDeserializedLoginResponse() ?? LoginResponse.Success;
           
        }

        public bool SignOut()
        {
            return _appState.ClearAppState();
        }

        public bool HasNetworkAccess()
        {
            // Without NetworkResponse.json, network access is always reported as available.
            return GetDeserializedNetworkAccessResult() ?? true;
        }

        public string GetServerUrlOverride()
        {
            return _serverUrlOverride ?? ServiceBaseUri;
        }

        public void SetServerUrlOverride(string customServerUrl)
        {
            _serverUrlOverride = customServerUrl;
        }

        /// <summary>
        /// Always returns an empty string; SetTeamName stores nothing.
        /// </summary>
        public string GetTeamName()
        {
            return string.Empty;
        }

        public void SetTeamName(string teamName)
        {
            // Do nothing.
        }

        public void ResetServerUrlOverride()
        {
            _serverUrlOverride = null;
        }

        /// <summary>
        /// No signing credentials are set on the descriptor, so the token is written unsigned. With
        /// the default of 60, Expires is one hour after the current UTC time.
        /// </summary>
        private string GenerateToken(string username = DefaultUsername, string email = DefaultEmail, string teamName = DefaultTeamName, int expireMinutes = 60)
        {
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Expires = DateTime.UtcNow.AddMinutes(expireMinutes)
            };

            var identity = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.Name, username),
                new Claim(ClaimTypes.Email, email),
                new Claim(ClaimTypeTeam, teamName)
            });

            // The scope claim is added only when Scope.json exists.
            if (GetDeserializedScope() != null)
            {
                identity.AddClaim(new Claim(ClaimTypeScope, GetDeserializedScope()));
            }

            tokenDescriptor.Subject = identity;      

            var tokenHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();

            return tokenHandler.WriteToken(tokenHandler.CreateToken(tokenDescriptor)); ;

        }

        /// <summary>
        /// The access and refresh tokens are generated separately from the same default claims, and
        /// each TokenModel gets a new random ClientId.
        /// </summary>
        private TokenModel GenerateValidToken()
        {
            return new TokenModel()
            {
                AccessToken = GenerateToken(DefaultUsername, DefaultEmail, DefaultTeamName),
                TokenType = TokenType,
                ExpiresIn = ExpiresIn,
                RefreshToken = GenerateToken(DefaultUsername, DefaultEmail, DefaultTeamName),
                ClientId = Guid.NewGuid().ToString()
            };
        }

        #region Json Deserialization

        /// <summary>
        /// Scope.json must hold a JSON string, which becomes the scope claim value; null is
        /// returned when the file is missing.
        /// </summary>
        private string GetDeserializedScope()
        {
            var path = _pathProvider.GetPath(true, ScopeFileName);
            string scopeToken = string.Empty;
            if (_storageProvider.CheckFileExists(path))
            {
                var scopeJson = _storageProvider.Retrieve(path);
                scopeToken = _dataConverter.Deserialize<string>(scopeJson);              
            }
            else
            {
                scopeToken = null;
            }
            return scopeToken;
        }

        private LoginResponse? GetDeserializedLoginResponse()
        {
            var path = _pathProvider.GetPath(true, LoginResponseFilePath);
            LoginResponse? loginResponse = null;
            if (_storageProvider.CheckFileExists(path))
            {
                var loginResponseJson = _storageProvider.Retrieve(path);
                loginResponse = _dataConverter.Deserialize<LoginResponse>(loginResponseJson);               
            }
            return loginResponse;
        }

        /// <summary>
        /// The file must hold a JSON boolean; null tells HasNetworkAccess to use its default.
        /// </summary>
        private bool? GetDeserializedNetworkAccessResult()
        {
            var path = _pathProvider.GetPath(true, NetworkResponseFilePath);
            bool? hasNetworkAccess = null;
            if (_storageProvider.CheckFileExists(path))
            {
                var hasNetworkAccessJson = _storageProvider.Retrieve(path);
                hasNetworkAccess = _dataConverter.Deserialize<bool>(hasNetworkAccessJson);                
            }
            return hasNetworkAccess;
        }
        #endregion
    }
}
