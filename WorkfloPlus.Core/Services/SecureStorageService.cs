/*
 * Keeps the access token and the authentication context in secure storage, each under its own
 * fixed key. Each Load reads back the object stored under the same key as its Save.
 * ClearSecureStorage removes both entries.
 */
using System.Threading.Tasks;
using Cyriro.Mobile.Components.SecureStorage;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Token;

namespace WorkfloPlus.Core.Services
{
    public class SecureStorageService : ISecureStorageService
    {
        /// <summary>
        /// These keys link a saved value to its Load method. If a key changes, values saved earlier
        /// under the old key can no longer be loaded.
        /// </summary>
        private const string AuthContextStorageKey = "WorkfloPlusAuthContext";
        private const string AccessTokenStorageKey = "WorkfloPlusAccessToken";

        private readonly ISecureStorageComponent _secureStorageComponent;

        public SecureStorageService(ISecureStorageComponent secureStorageComponent)
        {
            _secureStorageComponent = secureStorageComponent;
        }

        public async Task SaveAccessToken(TokenModel accessToken)
        {
            await _secureStorageComponent.SaveObject(AccessTokenStorageKey, accessToken);
        }

        public async Task<TokenModel> LoadAccessToken()
        {
            return await _secureStorageComponent.ReadObject<TokenModel>(AccessTokenStorageKey);
        }

        public async Task SaveAuthenticationContext(AuthenticationContext authContext)
        {
            await _secureStorageComponent.SaveObject(AuthContextStorageKey, authContext);
        }

        public async Task<AuthenticationContext> LoadAuthenticationContext()
        {
            return await _secureStorageComponent.ReadObject<AuthenticationContext>(AuthContextStorageKey);
        }

        public bool ClearSecureStorage()
        {
            // Both removals run before the results are combined, so the token entry is still
            // removed even if removing the context fails.
            var authContextCleared = _secureStorageComponent.RemoveObject(AuthContextStorageKey);
            var tokenCleared = _secureStorageComponent.RemoveObject(AccessTokenStorageKey);

            // Returns true only when both entries report removal; for example, a context removal
            // of true and a token removal of false give false.
            return authContextCleared && tokenCleared;
        }
    }
}
