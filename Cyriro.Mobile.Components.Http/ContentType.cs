/*
 * Holds string constants for HTTP media types and encodings; HttpConnection uses Gzip as its
 * Accept-Encoding value.
 */
namespace Cyriro.Mobile.Components.Http
{
	/// <summary>
	/// Http Content Types
	/// </summary>
	public static class ContentType
	{
		public const string Gzip = "gzip";
		public const string ApplicationJson = "application/json";
		public const string ApplicationWwwFormUrlEncoded = "application/x-www-form-urlencoded";
		public const string Any = "*/*";
	}
}
