// Stand-in machinery (no Android type): where the Google and Auth0 stand-ins get an identity
// provider's id token. The server stand-in plays the identity provider:
//   POST {WORKFLOPLUS_SERVER}/connect/token
//   form: grant_type=urn:workfloplus:stand-in:id_token, provider=google|auth0, client_id=<the app's
//         client id for that provider>, account=<WORKFLOPLUS_SIGNIN_ACCOUNT, default user@example.com>,
//         plus the provider's extra parameters (Auth0 "connection", Google "hosted_domain")
//   answer: JSON {"id_token": "<jwt>"} (HTTP 200), anything else is a failed sign-in.
// The id token is then handed to the app, which exchanges it (grant_type=external) as its code does.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Runtime
{
    internal static class SignInStandIn
    {
        public const string GoogleSignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";
        public const string GrantType = "urn:workfloplus:stand-in:id_token";
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static string Account =>
            System.Environment.GetEnvironmentVariable("WORKFLOPLUS_SIGNIN_ACCOUNT") is string a && a.Length > 0 ? a : "user@example.com";

        /// <summary>Returns (id token, account) or throws with the reason.</summary>
        public static async Task<(string Token, string Account)> IdTokenAsync(string provider, string clientId, IDictionary<string, string> extra, CancellationToken ct)
        {
            var server = System.Environment.GetEnvironmentVariable("WORKFLOPLUS_SERVER");
            if (string.IsNullOrEmpty(server)) throw new InvalidOperationException("WORKFLOPLUS_SERVER is not set: no identity provider to sign in with");
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = GrantType, ["provider"] = provider, ["client_id"] = clientId ?? "", ["account"] = Account
            };
            foreach (var kv in extra ?? new Dictionary<string, string>())
                if (kv.Value != null && !form.ContainsKey(kv.Key)) form[kv.Key] = kv.Value;
            using var resp = await Http.PostAsync(new Uri(new Uri(server), "/connect/token"), new FormUrlEncodedContent(form), ct).ConfigureAwait(false);
            var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) throw new InvalidOperationException($"sign-in refused ({(int)resp.StatusCode}): {body}");
            using var doc = JsonDocument.Parse(body);
            if (!doc.RootElement.TryGetProperty("id_token", out var t) || t.GetString() is not string token)
                throw new InvalidOperationException("the token endpoint gave no id_token");
            return (token, Account);
        }
    }
}
