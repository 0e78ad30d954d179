using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Token;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Manages storage (using secure storage) of data related to account logins
    /// </summary>
    public interface ISecureStorageService
    {
        /// <summary>
        /// Stores the access token
        /// </summary>
        /// <param name="accessToken">the access token should store everything that is needed to know who is using the app</param>
        /// <returns></returns>
        Task SaveAccessToken(TokenModel accessToken);

        /// <summary>
        /// Retrieves the access token
        /// </summary>
        /// <returns>the access token</returns>
        Task<TokenModel> LoadAccessToken();

        /// <summary>
        /// Stores the authentication context
        /// </summary>
        /// <param name="authContext">the auth context containing only the necessary data to perform a refresh token / concurrent auth</param><returns></returns>
        Task SaveAuthenticationContext(AuthenticationContext authContext);

        /// <summary>
        /// Retrieves the authentication context
        /// </summary>
        /// <returns>the auth context containing only the necessary data to perform a refresh token / concurrent auth</returns>
        Task<AuthenticationContext> LoadAuthenticationContext();

        /// <summary>
        /// Wipes all data stored using the secure storage
        /// </summary>
        /// <returns>returns true when it was cleared</returns>
        bool ClearSecureStorage();
    }
}
