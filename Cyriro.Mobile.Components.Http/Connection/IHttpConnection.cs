using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriro.Mobile.Components.Http.Connection
{
	/// <summary>
	/// Http Connection
	/// </summary>
	public interface IHttpConnection
	{
		/// <summary>
		/// Execute a <seealso cref="HttpRequestMessage"/> 
		/// <para>Network Connection should be checked before calling this method</para>
		/// </summary>
		/// <param name="httpRequestMessage"></param>
		/// <param name="cancellationToken"></param>
		/// <param name="httpCompletionOption"></param>
		/// <returns></returns>
		/// <exception cref="HttpConnectionException"></exception>
		/// <exception cref="System.Net.WebException"></exception>
		/// <exception cref="System.ArgumentNullException"></exception>
		Task<HttpResponseMessage> ExecuteRequestAsync( HttpRequestMessage httpRequestMessage, 
													   CancellationToken cancellationToken,
													   HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseContentRead );
	}
}
