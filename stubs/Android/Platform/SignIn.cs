// Stand-in machinery (no Android type): where the Google, Auth0 and MSAL (Microsoft) stand-ins get
// an identity provider's id token. The server stand-in (stubs/Server) plays the identity provider:
//   POST {WORKFLOPLUS_SERVER}/idp/token
//   form: provider=Google|Auth0|Microsoft, email=<WORKFLOPLUS_SIGNIN_ACCOUNT, default erin@acme.example>,
//         client_id=<the app's client id for that provider>, plus the provider's extra parameters
//   answer: JSON {"id_token": "<jwt>"} (HTTP 200); anything else is a failed sign-in.
// The app then exchanges the id token at /connect/token (grant_type=external) as its code does.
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
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static string Account =>
            System.Environment.GetEnvironmentVariable("WORKFLOPLUS_SIGNIN_ACCOUNT") is string a && a.Length > 0 ? a : "erin@acme.example";

        /// <summary>Returns (id token, account) or throws with the reason.</summary>
        public static async Task<(string Token, string Account)> IdTokenAsync(string provider, string clientId, IDictionary<string, string> extra, CancellationToken ct)
        {
            var server = System.Environment.GetEnvironmentVariable("WORKFLOPLUS_SERVER");
            if (string.IsNullOrEmpty(server)) throw new InvalidOperationException("WORKFLOPLUS_SERVER is not set: no identity provider to sign in with");
            var form = new Dictionary<string, string>
            {
                ["provider"] = provider, ["email"] = Account, ["client_id"] = clientId ?? ""
            };
            foreach (var kv in extra ?? new Dictionary<string, string>())
                if (kv.Value != null && !form.ContainsKey(kv.Key)) form[kv.Key] = kv.Value;
            using var resp = await Http.PostAsync(new Uri(new Uri(server), "/idp/token"), new FormUrlEncodedContent(form), ct).ConfigureAwait(false);
            var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) throw new InvalidOperationException($"sign-in refused ({(int)resp.StatusCode}): {body}");
            using var doc = JsonDocument.Parse(body);
            if (!doc.RootElement.TryGetProperty("id_token", out var t) || t.GetString() is not string token)
                throw new InvalidOperationException("the token endpoint gave no id_token");
            return (token, Account);
        }
    }
}
