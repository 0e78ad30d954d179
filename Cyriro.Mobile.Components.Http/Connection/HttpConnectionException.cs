using System;

namespace Cyriro.Mobile.Components.Http.Connection
{
	/// <summary>
	/// Http Connection Exception
	/// <para>Exception thrown for any Http Connection issues</para>
	/// </summary>
	public class HttpConnectionException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message"></param>
		public HttpConnectionException( string message ) : base( message )
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public HttpConnectionException( string message, Exception innerException ) : base( message, innerException )
		{
		}
	}
}
