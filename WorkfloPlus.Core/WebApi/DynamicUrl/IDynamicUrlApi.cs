using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts;

namespace WorkfloPlus.Core.WebApi.DynamicUrl
{
	/// <summary>
	/// Calls the given dynamic url and wraps the results in a GetApiResult.
	/// </summary>
	public interface IDynamicUrlApi
	{
		/// <summary>
		/// Attempts to get dynamic url results from the given dynamic url
		/// </summary>
		/// <returns>An <see cref="GetApiResult{T}"/></returns>
		Task<GetApiResult<DynamicUrlResult>> GetDynamicUrlResultsAsync(string dynamicUrl, CancellationToken cancellationToken);
	}
}
