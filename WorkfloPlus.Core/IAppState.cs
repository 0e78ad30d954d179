/*
 * Contract for per-session app state: authentication context, access token and its parsed JWT,
 * claim and scope queries, user and team lookups, download locks and the connected Bluetooth
 * device. Load, ClearAppState and InitializeAppState manage the lifecycle of this state.
 */
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Token;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core {
    public interface IAppState
    {
        AuthenticationContext AuthenticationContext { get; }

        TokenModel AccessToken { get; }

        JwtSecurityToken JwtToken { get; }

        Task<bool> Load();

        bool ClearAppState();

        Task InitializeAppState(AuthenticationContext authContext, TokenModel accessToken);

        Task UpdateAccessToken(TokenModel accessToken);

        bool HasScope(string value);

        bool HasClaim(string type, string value);

        string GetClaimValue(string type);

        string GetNameOrUsername(bool prioritizeUsername = false);

        string GetTeamName();

        string GetUserId();

        bool IsSyncDownloadInProgress { get; }

        /// <summary>
        /// Sync, auto and collections downloads each have their own TryGet and Release pair, and
        /// the returned CancellationTokenSource supplies a token for cancelling that work.
        /// </summary>
        CancellationTokenSource TryGetSyncDownloadLock();

        CancellationTokenSource TryGetAutoDownloadLock();

        CancellationTokenSource TryGetCollectionsDownloadLock();

        void ReleaseSyncDownloadLock();

        void ReleaseAutoDownloadLock();

        void ReleaseCollectionsDownloadLock();

        void CancelCurrentSyncOperation();

        void CancelAutoDownloadOperation();

        BluetoothDevice ConnectedBluetoothDevice { get; set; }

        /// <summary>
        /// Validation is a separate call from UpdateAccessToken, which takes the same token type.
        /// </summary>
        bool ValidateNewSessionToken(TokenModel newAccessToken);

        string GetTeamUrl();
    }
}
