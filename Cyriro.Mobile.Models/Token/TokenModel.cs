using Newtonsoft.Json;

namespace Cyriro.Mobile.Models.Token
{
    /// <summary>
    /// The /connect/token response; the same names are used when it is kept in secure storage.
    /// </summary>
    public class TokenModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("client_id")]
        public string ClientId { get; set; }
    }
}
