using System;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Authentication;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Interface for processing user logins
    /// </summary>
    public interface ILoginController
    {
        /// <summary>
        /// Client ids and domain configure the external OAuth sign-in providers.
        /// </summary>
        string GoogleServerClientId { get; }
        string DefaultAuthenticationApiBaseUrl { get; }
        string MicrosoftClientId { get; }
        string Auth0ClientId { get; }
        string Auth0Domain { get; }

        /// <summary>
        /// Applied as the timeout for outbound HTTP requests made during sign-in.
        /// </summary>
        int HttpRequestCancellationTimeoutInSeconds { get; }

        /// <summary>
        /// When true, the RealWear demo account login is available.
        /// </summary>
        bool IsDemoModeEnabled { get; }

        /// <summary>
        /// Creates a new <see cref="AuthenticationContext"/> instance populated with current server url,
        /// which will either be an override url (by calling <see cref="GetServerUrlOverride"/>) or the config on external storage.
        /// </summary>
        Task<AuthenticationContext> CreateAuthenticationContextForTeam(string teamName, CancellationToken cancellationToken);


        /// <summary>
        /// Creates a new <see cref="AuthenticationContext"/> instance populated with current server url,
        /// which will either be an QR Code override server url, a config on external storage server url or the default server url.
        /// </summary>
        /// <remarks>
        /// This overload is only used on RealWear whereby we check to see if there is some config on external storage for a team login.
        /// If config exists the devices prompts the user to login with their credentials otherwise it asks the user to scan a QR code.
        /// </remarks>
        Task<AuthenticationContext> CreateAuthenticationContextForRealwear(bool readServerConfigFromExternalStorage, CancellationToken cancellationToken);

        /// <summary>
        /// Logs the user in using their username and password
        /// </summary>
        Task<LoginResponse> LoginWithUsernamePasswordAsync(AuthenticationContext authContext, string username, string password, CancellationToken cancellationToken);

        /// <summary>
        /// Logs the user in with their OAuth2 provider token.
        /// </summary>
        Task<LoginResponse> LoginWithExternalOAuthTokenAsync(AuthenticationContext authContext, OAuthProvider provider, string token, CancellationToken cancellationToken);


        /// <summary>
        /// Logs the user in to the demo account on RealWear.
        /// </summary>
        /// <remarks>
        /// This functionality is only supported for RealWear, so when this method is called
        /// we authenticate the user with a specific username and password.
        /// </remarks>
        Task<LoginResponse> LoginWithDemoAccountForRealwearAsync(AuthenticationContext authContext, CancellationToken cancellationToken);

        /// <summary>
        /// Create a device code session on the server to login on a RealWear device
        /// </summary>
        Task<CreateDeviceCodeResult> CreateDeviceCodeSessionForRealwear(AuthenticationContext authContext, CancellationToken cancellationToken);

        /// <summary>
        /// Asks the server for a particular device code session's status
        /// </summary>
        Task<DeviceCodeSessionStatusResult> GetDeviceCodeSessionStatus(AuthenticationContext authContext, Guid deviceCodeSessionId, CancellationToken cancellationToken);

        /// <summary>
        /// Loggs the user into a device by a device code session
        /// </summary>
        Task<LoginResponse> LoginWithDeviceCodeSession(AuthenticationContext authContext, Guid deviceCodeSessionId, CancellationToken cancellationToken);

        /// <summary>
        /// Runs the post-login steps; isReauthenticating distinguishes a renewed session from a
        /// fresh sign-in.
        /// </summary>
        Task<bool> HandleSuccessfullLogin(bool isReauthenticating, CancellationToken cancellationToken);

        /// <summary>
        /// Checked before attempting sign-in calls that require the server.
        /// </summary>
        bool HasNetworkAccess();

        /// <summary>
        /// Used on RealWear to choose between credential login and QR code scanning.
        /// </summary>
        bool HasTeamServerConfigOnExternalStorage();

		#region ServerUrlOverride

		/// <summary>
		/// The override, when set, takes precedence over the default server url when building an
		/// authentication context.
		/// </summary>
		string GetServerUrlOverride();

		void SetServerUrlOverride(string customServerUrl);

        /// <summary>
        /// Team name feeds CreateAuthenticationContextForTeam.
        /// </summary>
        string GetTeamName();

        void SetTeamName(string teamName);

		/// <summary>
		/// Resets the server URL override.
		/// </summary>
		void ResetServerUrlOverride();

		#endregion
	}
}
