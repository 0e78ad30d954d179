/*
 * Sign-in options for the external identity connection: a display name, the connection name and
 * extra key-value settings.
 */
using System.Collections.Generic;

namespace Cyriro.Mobile.Models.Authentication
{
    public class Auth0Options
    {
        public string DisplayName { get; set; }

        public string Connection { get; set; }

        public IDictionary<string, string> Extras { get; set; }
    }
}
