/*
 * Sign-in options holding the hosted domain for Google sign-in.
 */
namespace Cyriro.Mobile.Models.Authentication
{
    public class GoogleOptions
    {
        public string HostedDomain { get; set; }
    }
}
