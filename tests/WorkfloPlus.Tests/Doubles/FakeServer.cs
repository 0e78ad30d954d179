/*
 * An in-memory HTTP server that the fake connection calls once for every request. Handle logs each
 * request, then takes the first route whose method matches and whose regular expression matches
 * the whole path. Because On inserts at the front, routes added later win over earlier ones,
 * including the defaults set up in the constructor. Bearer-protected routes go through Authorized,
 * which looks the token up in the set filled by IssueTokens; refresh tokens are single-use. Tests
 * read Requests to check call order and change Settings, Workflows and WorkflowZips, which the
 * routes read at request time.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using WorkfloPlus.Core;
using WorkfloPlus.Core.WebApi.Settings.DataContracts;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>
    /// The server function behind FakeHttpConnection: identity provider (team acme, user alice /
    /// alice-pw, password and refresh_token grants), team settings, workflows and their zips, job
    /// uploads and assignment, empty lists of jobs, suggestions, collections and scheduled jobs.
    /// Calls needing a bearer get 401 unless it is a token the server still accepts. Tests change
    /// the data, reject the issued tokens, or put their own routes first with On.
    /// </summary>
    public class FakeServer
    {
        public const string BaseUrl = "https://workfloplus.test";
        /// <summary>
        /// Subject claim put into every issued token.
        /// </summary>
        public const string UserId = "10000000-0000-4000-8000-000000000001";

        /// <summary>
        /// One logged call: Bearer is the Authorization header's parameter or null without a
        /// header, and Body is null for requests without content.
        /// </summary>
        public record Request(string Method, string PathAndQuery, string Bearer, string Body);

        public List<Request> Requests { get; } = new List<Request>();
        public ServerSettingsModel Settings { get; set; } = new ServerSettingsModel { EnableJobNaming = true };
        public List<MyWorkflow> Workflows { get; } = new List<MyWorkflow>();
        /// <summary>
        /// Zip bytes keyed by workflow version id, which is the fourth path segment of a download
        /// request.
        /// </summary>
        public Dictionary<Guid, byte[]> WorkflowZips { get; } = new Dictionary<Guid, byte[]>();

        /// <summary>
        /// Routes in priority order; index 0 is tried first.
        /// </summary>
        private readonly List<(string Method, Regex Path, Func<HttpRequestMessage, string, HttpResponseMessage> Answer)> _routes =
            new List<(string, Regex, Func<HttpRequestMessage, string, HttpResponseMessage>)>();
        /// <summary>
        /// Access tokens currently accepted, always read and changed under a lock on the set
        /// itself.
        /// </summary>
        private readonly HashSet<string> _accessTokens = new HashSet<string>();
        /// <summary>
        /// Refresh tokens not yet redeemed; each is removed when used.
        /// </summary>
        private readonly HashSet<string> _refreshTokens = new HashSet<string>();

        public FakeServer()
        {
            // Registered first, so every later registration outranks it; order among the defaults
            // matters only where their patterns overlap.
            On("GET", "/.well-known/openid-configuration", (r, b) => Json(new
            {
                ServiceBase = BaseUrl, HMTDemoEndpoint = BaseUrl + "/api/demo/token", HMTRealwearDeviceCodeEntryUrl = BaseUrl + "/device"
            }));
            On("GET", "/api/team/public/acme", (r, b) => Json(new { Name = "acme", LocalOptions = new { } }));
            // The token endpoint reads its form-encoded body and needs no bearer.
            On("POST", "/connect/token", (r, b) => Token(HttpUtility.ParseQueryString(b)));
            On("GET", "/api/user/permissions", (r, b) => Authorized(r, () => Json(new Dictionary<string, bool> { ["executor"] = true })));
            On("GET", "/teamsettings/v1/", (r, b) => Authorized(r, () => Json(Settings)));
            On("GET", "/workflows/v1/my", (r, b) => Authorized(r, () => Json(Workflows)));
            // Both ids are matched by [^/]+, so a download for a version without stored bytes
            // reaches the handler and gets 404 not_found.
            On("GET", "/workflows/v1/[^/]+/[^/]+/download", (r, b) => Authorized(r, () =>
                WorkflowZips.TryGetValue(Guid.Parse(r.RequestUri.Segments[4].TrimEnd('/')), out var zip)
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(zip) }
                    : Error(HttpStatusCode.NotFound, "not_found")));
            On("POST", "/jobs/v1/basicSync", (r, b) => Authorized(r, () => new HttpResponseMessage(HttpStatusCode.OK)));
            On("POST", "/jobs/v1/[^/]+/assign/[^/]+", (r, b) => Authorized(r, () => new HttpResponseMessage(HttpStatusCode.OK)));
            // All three list routes answer with an empty JSON array.
            foreach (var list in new[] { "/jobs/v1/my", "/suggestions/v1/nextworkflowsuggestions", "/scheduledjobs/v1/my" })
                On("GET", list, (r, b) => Authorized(r, () => Json(new object[0])));
            On("GET", "/collections/v1/", (r, b) => Authorized(r, () => Json(new { Collections = new object[0] })));
        }

        /// <summary>Puts a route before the others; path is a regular expression over the path.</summary>
        public void On(string method, string path, Func<HttpRequestMessage, string, HttpResponseMessage> answer)
        {
            // The pattern is anchored at both ends, so a route never matches a longer path;
            // characters such as "." keep their regex meaning.
            _routes.Insert(0, (method, new Regex("^" + path + "$"), answer));
        }

        public HttpResponseMessage Handle(HttpRequestMessage request)
        {
            // The body is read once, blocking on the content, and handed to the route along with
            // the request.
            var body = request.Content?.ReadAsStringAsync().Result;
            lock (Requests)
            {
                Requests.Add(new Request(request.Method.Method, request.RequestUri.PathAndQuery,
                    request.Headers.Authorization?.Parameter, body));
            }

            // Matching uses AbsolutePath, so the query string never affects route choice although
            // it is logged; a default tuple from FirstOrDefault has a null Answer, which marks no
            // match.
            var route = _routes.FirstOrDefault(r => r.Method == request.Method.Method && r.Path.IsMatch(request.RequestUri.AbsolutePath));
            return route.Answer == null ? Error(HttpStatusCode.NotFound, "not_found") : route.Answer(request, body);
        }

        /// <summary>The access tokens issued so far are no longer accepted (they expired or were revoked).</summary>
        public void RejectIssuedAccessTokens()
        {
            // Refresh tokens are kept, so a client can still exchange one for a fresh access
            // token.
            lock (_accessTokens) _accessTokens.Clear();
        }

        /// <summary>A workflow the server offers, with a zip of the given procedure file (and any other files).</summary>
        public MyWorkflow AddWorkflow(string name, string procedureFile, params string[] otherFiles)
        {
            var workflow = new MyWorkflow
            {
                TemplateId = Guid.NewGuid(), Name = name,
                WorkflowVersion = new MyWorkflowVersion { VersionId = Guid.NewGuid(), Version = "1.0", LastUpdated = DateTime.UtcNow }
            };
            Workflows.Add(workflow);
            // A null procedure file is dropped, so passing null gives a zip of the other files
            // only, or an empty zip when there are none.
            WorkflowZips[workflow.WorkflowVersion.VersionId] = Zip(new[] { procedureFile }.Concat(otherFiles).Where(f => f != null).ToArray());
            return workflow;
        }

        public static string Procedure(string name) => Path.Combine(AppContext.BaseDirectory, "Data", "Procedures", name);

        /// <summary>A zip of files by name only, as the server sends workflows.</summary>
        public static byte[] Zip(params string[] files)
        {
            var memory = new MemoryStream();
            using (var zip = new ZipOutputStream(memory))
            {
                foreach (var file in files)
                {
                    // Entries are named by file name only, without folders.
                    zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)));
                    // Names that are not existing files get placeholder text, so tests can list
                    // files such as an image without supplying them.
                    var bytes = File.Exists(file) ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("content of " + file);
                    zip.Write(bytes, 0, bytes.Length);
                    zip.CloseEntry();
                }
            }

            // Disposing the zip stream finishes the archive; ToArray is read afterwards, which a
            // MemoryStream allows even once closed.
            return memory.ToArray();
        }

        public static HttpResponseMessage Json(object body, HttpStatusCode status = HttpStatusCode.OK)
            => new HttpResponseMessage(status) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };

        /// <summary>
        /// Errors carry OAuth-style error and error_description fields, both set to the same code.
        /// </summary>
        public static HttpResponseMessage Error(HttpStatusCode status, string error)
            => Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = error }, status);

        private HttpResponseMessage Authorized(HttpRequestMessage request, Func<HttpResponseMessage> answer)
        {
            var bearer = request.Headers.Authorization?.Parameter;
            lock (_accessTokens)
            {
                // A missing header and an unknown or revoked token are answered alike with 401
                // invalid_token.
                if (bearer == null || !_accessTokens.Contains(bearer))
                {
                    return Error(HttpStatusCode.Unauthorized, "invalid_token");
                }
            }

            return answer();
        }

        private HttpResponseMessage Token(System.Collections.Specialized.NameValueCollection form)
        {
            switch (form["grant_type"])
            {
                // A password grant succeeds only for the one fixed team, user and password; any
                // other password grant is invalid_grant.
                case "password" when form["team"] == "acme" && form["username"] == "alice" && form["password"] == "alice-pw":
                    return IssueTokens(form["client_id"]);
                case "password":
                    return Error(HttpStatusCode.BadRequest, "invalid_grant");
                case "refresh_token":
                    lock (_refreshTokens)
                    {
                        // Redeeming removes the token, so a refresh token used a second time, or
                        // never issued, gets invalid_grant.
                        if (!_refreshTokens.Remove(form["refresh_token"] ?? ""))
                        {
                            return Error(HttpStatusCode.BadRequest, "invalid_grant");
                        }
                    }

                    return IssueTokens(form["client_id"]);
                default:
                    return Error(HttpStatusCode.BadRequest, "unsupported_grant_type");
            }
        }

        private HttpResponseMessage IssueTokens(string clientId)
        {
            // The jti claim makes each access token distinct even when two are issued with the
            // same timestamps.
            var claims = new List<Claim>
            {
                new Claim("sub", UserId), new Claim(AppState.ClaimTypeName, "Alice Archer"), new Claim(AppState.ClaimTypeEmail, "alice@acme.example"),
                new Claim(AppState.ClaimTypeCyriroTeam, "acme"), new Claim(AppState.ClaimTypeScope, AppState.ScopeReadJob),
                new Claim(AppState.ClaimTypeScope, AppState.ScopeReadReports), new Claim("jti", Guid.NewGuid().ToString())
            };
            // The signature is never checked by this server; Authorized only looks tokens up in
            // the issued set.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("fake-server-signing-key-0123456789abcdef"));
            // Valid from one minute back to one hour ahead, consistent with the expires_in of 3600
            // seconds sent below.
            var jwt = new JwtSecurityToken(BaseUrl, "workfloplus", claims, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddHours(1),
                new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            var access = new JwtSecurityTokenHandler().WriteToken(jwt);
            var refresh = Guid.NewGuid().ToString("N");
            lock (_accessTokens) _accessTokens.Add(access);
            lock (_refreshTokens) _refreshTokens.Add(refresh);
            // client_id is echoed back as received, null if the form had none.
            return Json(new Dictionary<string, object>
            {
                ["access_token"] = access, ["refresh_token"] = refresh, ["token_type"] = "Bearer", ["expires_in"] = 3600, ["client_id"] = clientId
            });
        }
    }
}
