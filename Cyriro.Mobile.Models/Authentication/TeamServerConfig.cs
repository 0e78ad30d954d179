/*
 * Holds the base URL of the authentication server used for sign-in.
 */
namespace Cyriro.Mobile.Models.Authentication
{
    public class TeamServerConfig
    {
        public string AuthenticationServerBaseUrl { get; set; }
    }
}
