using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;

namespace WorkfloPlus.Core.WebApi.Collections
{
	/// <summary>
	/// Fetches all collections in one response model.
	/// </summary>
	public interface ICollectionsApi
	{
		/// <summary>
		/// Attempts to get all collections from the server
		/// </summary>
		/// <returns>An <see cref="GetApiResult{T}"/></returns>
		Task<GetApiResult<CollectionResponseModel>> GetCollectionsFromServerAsync(CancellationToken cancellationToken);
	}
}
