using System;

namespace Cyriro.Mobile.Models.Authentication
{
    /// <summary>
    /// Where a signed-in session talks to; kept as JSON in secure storage.
    /// </summary>
    public class AuthenticationContext
    {
        public Uri AuthenticationServiceBaseUri { get; set; }

        public bool IsDefaultAuthServiceBaseUri { get; set; }

        public string TeamUrl { get; set; }

        public OpenIdConfiguration OpenIdConfiguration { get; set; }

        public PublicTeamConfig PublicTeamConfig { get; set; }

        /// <summary>
        /// Resolves an API path against the service base the OpenID configuration names, or
        /// against the authentication server when it names none.
        /// </summary>
        public Uri BuildServiceUri(string path)
        {
            var baseUri = AuthenticationServiceBaseUri;
            if (Uri.TryCreate(OpenIdConfiguration?.ServiceBase, UriKind.Absolute, out var serviceBase))
            {
                baseUri = serviceBase;
            }

            return new Uri(baseUri, path);
        }
    }
}
