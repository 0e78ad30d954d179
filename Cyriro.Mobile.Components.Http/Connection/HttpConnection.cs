/*
 * Sends caller-built HTTP requests through one HttpClient created in the constructor. When
 * compression is enabled, that client asks servers for gzip and decompresses gzip or deflate
 * responses itself. Send failures are rewrapped: an HttpRequestException becomes an
 * HttpConnectionException, and a WebException becomes a new WebException whose message carries its
 * status.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Error.Exception;

namespace Cyriro.Mobile.Components.Http.Connection
{
	/// <summary>
	/// Http Connection
	/// <para>Custom Http connection wrapper around <seealso cref="HttpClient"/></para>
	/// </summary>
	public class HttpConnection : IHttpConnection
	{
		/// <summary>
		/// Created once and shared by every request sent through this instance.
		/// </summary>
		private readonly HttpClient _httpClient;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="useGZipCompression"></param>
		public HttpConnection( bool useGZipCompression )
		{
			_httpClient = CreateHttpClient( useGZipCompression );
		}

		public async Task<HttpResponseMessage> ExecuteRequestAsync( HttpRequestMessage httpRequestMessage, 
																	CancellationToken cancellationToken,
																	HttpCompletionOption httpCompletionOption = HttpCompletionOption.ResponseContentRead)
		{
			Throw.IfNull( httpRequestMessage, nameof(httpRequestMessage) );

			try
			{
				return await _httpClient.SendAsync( httpRequestMessage, httpCompletionOption, cancellationToken );
			}
			catch( HttpRequestException httpRequestException )
			{
				throw new HttpConnectionException( $"Error while executing HTTP request: {httpRequestMessage}", httpRequestException );
			}
			catch( WebException webException )
			{
				throw new WebException( $"Unable to connect to HTTP resource: {webException.Status}", webException );
			}
			finally
			{
				// Runs on success, failure and cancellation alike, so the request is disposed
				// after one send and the caller cannot resend it.
				httpRequestMessage?.Dispose();
			}
		}

		private HttpClient CreateHttpClient( bool useGZipCompression )
		{
			HttpClient client;

			if ( useGZipCompression )
			{
				client = new HttpClient( new HttpClientHandler { AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip } );
				// The handler above decompresses responses; this header asks the server for gzip,
				// using the token from ContentType.
				client.DefaultRequestHeaders.AcceptEncoding.Add( new StringWithQualityHeaderValue( ContentType.Gzip ) );
			}
			else
			{
				client = new HttpClient();
			}

			return client;
		}
	}
}
