/*
 * Covers sign-in: loading OpenID configuration and public team config from an auth service base
 * URI, then logging in by username and password, external OAuth token, demo account or device code
 * session, and signing out. It also keeps local settings for a server URL override and a team
 * name, and reports network access.
 */
using Cyriro.Mobile.Models.Authentication;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Contains methods to verify Login of a user and determines the Auth and Team settings of a user
    /// </summary>
    public interface ILoginService
    {
        /// <summary>
        /// Every asynchronous call in this interface takes a cancellation token; the remaining
        /// members are synchronous.
        /// </summary>
        Task<OpenIdConfiguration> LoadOpenIdConfigurationFromServer(Uri authServiceBaseUri, CancellationToken cancellationToken);

        Task<PublicTeamConfig> LoadPublicTeamConfig(string teamName, Uri authServiceBaseUri, CancellationToken cancellationToken);

        /// <summary>
        /// Each login method takes an authentication context and returns a LoginResponse.
        /// </summary>
        Task<LoginResponse> LoginWithUsernamePasswordAsync(AuthenticationContext authContext, string username, string password, CancellationToken cancellationToken);

        Task<LoginResponse> LoginWithExternalOAuthTokenAsync(AuthenticationContext authContext, OAuthProvider provider, string token, CancellationToken cancellationToken);

        Task<LoginResponse> LoginWithDemoAccountForRealwearAsync(AuthenticationContext authContext, CancellationToken cancellationToken);

        Task<CreateDeviceCodeResult> CreateDeviceCodeSessionForRealwear(AuthenticationContext authContext, CancellationToken cancellationToken);

        /// <summary>
        /// The status and login calls identify the device code session by its Guid.
        /// </summary>
        Task<DeviceCodeSessionStatusResult> GetDeviceCodeSessionStatus(AuthenticationContext authContext, Guid deviceCodeSessionId, CancellationToken cancellationToken);

        Task<LoginResponse> LoginWithDeviceCodeSession(AuthenticationContext authContext, Guid deviceCodeSessionId, CancellationToken cancellationToken);

        /// <summary>
        /// Logs out the current user session.
        /// </summary>
        /// <returns></returns>
        bool SignOut();

        bool HasNetworkAccess();

        string GetServerUrlOverride();      //Returns the serverUrl from the settingsRepository

        void SetServerUrlOverride(string customServerUrl);
        
        string GetTeamName();

        void SetTeamName(string teamName);

        void ResetServerUrlOverride();
    }
}
