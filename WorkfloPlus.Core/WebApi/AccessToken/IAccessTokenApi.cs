using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Authentication;
using Cyriro.Mobile.Models.Token;

namespace WorkfloPlus.Core.WebApi.AccessToken
{
	/// <summary>
	/// Exchanges the current token for a new one within the given authentication context.
	/// </summary>
	public interface IAccessTokenApi
	{
		/// <summary>
		/// Refreshes the access token
		/// </summary>
		/// <param name="authContext">Authentication context</param>
		/// <param name="accessToken">Access token model</param>
		/// <param name="cancellationToken"></param>
		/// <returns>New access token</returns>
		Task<TokenModel> RefreshAccessToken(AuthenticationContext authContext, TokenModel accessToken,
			CancellationToken cancellationToken);
	}
}
