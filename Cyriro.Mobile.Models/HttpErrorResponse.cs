using Newtonsoft.Json;

namespace Cyriro.Mobile.Models
{
    /// <summary>
    /// Error body of a failed request, in the OAuth2 error response form.
    /// </summary>
    public class HttpErrorResponse
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
