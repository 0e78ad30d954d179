// Stand-in for the WorkfloPlus server and identity provider: its data and state. Reads the data
// folder (never writes it) and keeps what the apps post in a state folder, so later calls see it.
// Also issues and checks the tokens, packs workflow zips and writes the PDF reports.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.IdentityModel.Tokens;

namespace WorkfloPlus.StandIn.Server
{
    public class Store
    {
        public const string ScopeJobRead = "https://www.workfloplus.com/auth/job.read";
        public const string ScopeReportsRead = "https://www.workfloplus.com/auth/reports.read";
        private const string ApiAudience = "workfloplus-api";

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            WriteIndented = true
        };

        public readonly object Lock = new object();
        public readonly string DataDir;
        public readonly string StateDir;
        public readonly TeamData Team;
        public readonly List<UserData> Users;
        public readonly List<WorkflowData> Workflows;
        public readonly List<CollectionData> Collections;
        public readonly JsonObject Lists;
        public readonly List<ScheduledJobData> ScheduledJobs;
        public readonly List<StoredJob> Jobs;
        public readonly List<ApprovalData> Approvals;
        public readonly Dictionary<Guid, DeviceSession> DeviceSessions = new Dictionary<Guid, DeviceSession>();
        private readonly List<RefreshTokenData> _refreshTokens;
        private readonly SymmetricSecurityKey _key;
        private readonly Dictionary<string, byte[]> _zips = new Dictionary<string, byte[]>();

        public Store(string dataDir, string stateDir)
        {
            DataDir = dataDir;
            StateDir = stateDir;
            Directory.CreateDirectory(Path.Combine(stateDir, "resources"));
            Team = Read<TeamData>(Path.Combine(dataDir, "team.json"));
            Users = Read<List<UserData>>(Path.Combine(dataDir, "users.json"));
            Workflows = Read<List<WorkflowData>>(Path.Combine(dataDir, "workflows.json"));
            Collections = Read<List<CollectionData>>(Path.Combine(dataDir, "collections.json")) ?? new List<CollectionData>();
            Lists = Read<JsonObject>(Path.Combine(dataDir, "lists.json")) ?? new JsonObject();
            // Scheduled jobs change as the apps report progress, so the state copy wins once made.
            ScheduledJobs = Read<List<ScheduledJobData>>(StatePath("scheduledjobs.json"))
                            ?? Read<List<ScheduledJobData>>(Path.Combine(dataDir, "scheduledjobs.json")) ?? new List<ScheduledJobData>();
            foreach (var job in ScheduledJobs)
                foreach (var task in job.Tasks)
                    task.ParentScheduledJobId = job.JobId;
            Jobs = Read<List<StoredJob>>(StatePath("jobs.json")) ?? new List<StoredJob>();
            Approvals = Read<List<ApprovalData>>(StatePath("approvals.json")) ?? new List<ApprovalData>();
            _refreshTokens = Read<List<RefreshTokenData>>(StatePath("refresh-tokens.json")) ?? new List<RefreshTokenData>();
            _key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Team.SigningKey));
        }

        private static T Read<T>(string path) where T : class
            => File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json) : null;

        private string StatePath(string name) => Path.Combine(StateDir, name);

        // Call under Lock. Writes a state file whole (temp file, then rename).
        public void Save(string name, object value)
        {
            var path = StatePath(name);
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(value, Json));
            File.Move(path + ".tmp", path, true);
        }

        public void SaveScheduledJobs() => Save("scheduledjobs.json", ScheduledJobs);
        public void SaveJobs() => Save("jobs.json", Jobs);
        public void SaveApprovals() => Save("approvals.json", Approvals);

        // ---- team and users ----

        // "default" is the name the app looks up when a server URL is typed as the team name.
        public bool IsTeam(string name)
            => string.Equals(name, Team.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(name, "default", StringComparison.OrdinalIgnoreCase);

        public UserData FindUser(string nameOrEmail)
            => Users.FirstOrDefault(u => string.Equals(u.Username, nameOrEmail, StringComparison.OrdinalIgnoreCase)
                                         || string.Equals(u.Email, nameOrEmail, StringComparison.OrdinalIgnoreCase));

        public UserData UserById(string id) => Users.FirstOrDefault(u => u.UserId == id);

        public static bool PasswordMatches(UserData user, string password)
            => user.Password != null && password != null
               && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(user.Password), Encoding.UTF8.GetBytes(password));

        // ---- tokens ----

        // The /connect/token answer (the app's TokenModel names), with a new refresh token.
        public Dictionary<string, object> IssueTokens(UserData user, string issuer, string clientId)
        {
            clientId = string.IsNullOrEmpty(clientId) ? Team.ClientId : clientId;
            var now = DateTime.UtcNow;
            var claims = new List<Claim>
            {
                new Claim("sub", user.UserId), new Claim("name", user.Name ?? user.Username), new Claim("email", user.Email ?? ""),
                new Claim("preferred_username", user.Username), new Claim("cyriro.workfloplus.team", Team.Name), new Claim("client_id", clientId)
            };
            claims.AddRange((user.Scopes ?? UserData.DefaultScopes).Select(s => new Claim("scope", s)));
            var jwt = new JwtSecurityToken(issuer, ApiAudience, claims, now, now.AddSeconds(Team.AccessTokenSeconds),
                new SigningCredentials(_key, SecurityAlgorithms.HmacSha256));
            var refresh = new RefreshTokenData
            {
                Token = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32)), UserId = user.UserId, ClientId = clientId,
                Expires = now.AddDays(Team.RefreshTokenDays)
            };
            lock (Lock)
            {
                _refreshTokens.RemoveAll(t => t.Expires < now);
                _refreshTokens.Add(refresh);
                Save("refresh-tokens.json", _refreshTokens);
            }

            return new Dictionary<string, object>
            {
                ["access_token"] = Handler().WriteToken(jwt), ["token_type"] = "Bearer", ["expires_in"] = Team.AccessTokenSeconds,
                ["refresh_token"] = refresh.Token, ["client_id"] = clientId, ["scope"] = string.Join(" ", user.Scopes ?? UserData.DefaultScopes)
            };
        }

        // Used once: a refresh hands out a new refresh token and drops the old one.
        public RefreshTokenData TakeRefreshToken(string token)
        {
            lock (Lock)
            {
                var found = _refreshTokens.FirstOrDefault(t => t.Token == token && t.Expires > DateTime.UtcNow);
                if (found != null)
                {
                    _refreshTokens.Remove(found);
                    Save("refresh-tokens.json", _refreshTokens);
                }

                return found;
            }
        }

        // The user of a valid, unexpired access token issued here; null otherwise.
        public UserData ValidateAccessToken(string jwt)
        {
            var sub = Validate(jwt, ApiAudience)?.FindFirst("sub")?.Value;
            return sub == null ? null : UserById(sub);
        }

        // The id token the sign-in stand-ins (Google, Microsoft, Auth0) hand to the app.
        public string IssueIdToken(string provider, string email, string issuer)
        {
            var now = DateTime.UtcNow;
            var claims = new[] { new Claim("sub", email), new Claim("email", email), new Claim("token_use", "id") };
            return Handler().WriteToken(new JwtSecurityToken(issuer, provider, claims, now, now.AddMinutes(10),
                new SigningCredentials(_key, SecurityAlgorithms.HmacSha256)));
        }

        // The e-mail in a valid id token issued here for that provider; null otherwise.
        public string ValidateIdToken(string token, string provider)
        {
            var principal = Validate(token, provider);
            return principal?.FindFirst("token_use")?.Value == "id" ? principal.FindFirst("email")?.Value : null;
        }

        private ClaimsPrincipal Validate(string jwt, string audience)
        {
            if (string.IsNullOrEmpty(jwt)) return null;
            try
            {
                return Handler().ValidateToken(jwt, new TokenValidationParameters
                {
                    ValidateIssuer = false, ValidAudience = audience, IssuerSigningKey = _key, ClockSkew = TimeSpan.FromSeconds(30)
                }, out _);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static JwtSecurityTokenHandler Handler()
        {
            var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
            handler.OutboundClaimTypeMap.Clear();
            return handler;
        }

        // Key for URLs fetched without a token (workflow zips and collection CSVs via DownloadManager).
        public string UrlKey(string path)
        {
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Team.SigningKey));
            return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(path))).ToLowerInvariant().Substring(0, 32);
        }

        public static string Sha256(byte[] data) => Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();

        // ---- device codes ----

        public DeviceSession CreateDeviceSession(Guid sessionId)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            lock (Lock)
            {
                if (DeviceSessions.TryGetValue(sessionId, out var existing) && !existing.Used && existing.Expires > DateTime.UtcNow)
                    return existing;
                var chars = Enumerable.Range(0, 8).Select(_ => letters[RandomNumberGenerator.GetInt32(letters.Length)]).ToArray();
                var session = new DeviceSession
                {
                    SessionId = sessionId, Code = new string(chars, 0, 4) + "-" + new string(chars, 4, 4),
                    Expires = DateTime.UtcNow.AddMinutes(Team.DeviceCodeMinutes)
                };
                DeviceSessions[sessionId] = session;
                return session;
            }
        }

        public DeviceSession FindDeviceSessionByCode(string code)
        {
            string Norm(string c) => new string((c ?? "").Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
            lock (Lock)
                return DeviceSessions.Values.FirstOrDefault(s => Norm(s.Code) == Norm(code) && !s.Used && s.Expires > DateTime.UtcNow);
        }

        // ---- workflows ----

        public IEnumerable<WorkflowData> WorkflowsFor(UserData user)
            => Workflows.Where(w => w.Versions.Count > 0 && (w.UserIds == null || w.UserIds.Contains(user.UserId)));

        public static VersionData Latest(WorkflowData workflow) => workflow.Versions.OrderBy(v => v.LastUpdated).Last();

        // The version's folder as a zip of files only (no folder entries), %SERVER% in .kpc files replaced.
        public byte[] WorkflowZip(VersionData version, string serverBase)
        {
            var cacheKey = version.VersionId + " " + serverBase;
            lock (Lock)
                if (_zips.TryGetValue(cacheKey, out var cached)) return cached;
            using var memory = new MemoryStream();
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                foreach (var file in Directory.GetFiles(Path.Combine(DataDir, "workflows", version.Folder)).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var bytes = File.ReadAllBytes(file);
                    if (file.EndsWith(".kpc", StringComparison.OrdinalIgnoreCase))
                        bytes = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes).Replace("%SERVER%", serverBase));
                    using var entry = zip.CreateEntry(Path.GetFileName(file), CompressionLevel.Optimal).Open();
                    entry.Write(bytes, 0, bytes.Length);
                }
            }

            var result = memory.ToArray();
            lock (Lock) _zips[cacheKey] = result;
            return result;
        }

        // ---- jobs (kept as the app's JobModel JSON) ----

        public static JsonNode Get(JsonNode node, string name) => node is JsonObject o && o.TryGetPropertyValue(name, out var v) ? v : null;

        public static string Text(JsonNode node)
            => node is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : node?.ToJsonString();

        // Checks a posted job; returns why it is refused, or null.
        public static string CheckJob(JsonObject job)
        {
            var meta = Get(job, "Metadata") as JsonObject;
            if (meta == null) return "Metadata is required";
            foreach (var field in new[] { "ClientJobId", "WorkflowId", "WorkflowVersionId" })
                if (!Guid.TryParse(Text(Get(meta, field)), out _)) return $"Metadata.{field} must be a GUID";
            var steps = Steps(job, "CompletedSteps").Concat(Steps(job, "CancelledSteps")).ToList();
            if (Get(meta, "CurrentStep") is JsonObject current) steps.Add(current);
            foreach (var step in steps)
            {
                var inner = Get(step, "SingleStep") ?? Get(step, "ReportStep");
                if (inner == null) return "a step has neither SingleStep nor ReportStep";
                if (!Guid.TryParse(Text(Get(inner, "UniqueStepId")), out _)) return "a step's UniqueStepId must be a GUID";
                if (Get(inner, "Started") == null) return "a step has no Started time";
            }

            return null;
        }

        public static IEnumerable<JsonObject> Steps(JsonObject job, string list)
            => (Get(job, list) as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        public StoredJob SaveJob(JsonObject job, UserData user)
        {
            var meta = (JsonObject)Get(job, "Metadata");
            if (Get(meta, "Metadata") == null) meta["Metadata"] = new JsonObject();
            var clientJobId = Guid.Parse(Text(Get(meta, "ClientJobId"))).ToString();
            lock (Lock)
            {
                var stored = Jobs.FirstOrDefault(j => j.ClientJobId == clientJobId);
                if (stored == null)
                {
                    stored = new StoredJob { JobId = Guid.NewGuid().ToString(), ClientJobId = clientJobId, OwnerId = user.UserId };
                    Jobs.Add(stored);
                }

                job.Remove("JobId");
                job["JobId"] = stored.JobId;
                stored.Job = job;
                stored.Received = DateTime.UtcNow;
                SaveJobs();
                return stored;
            }
        }

        // By the app's job instance id (ClientJobId) or the server's JobId.
        public StoredJob FindJob(string id)
        {
            if (Guid.TryParse(id, out var guid)) id = guid.ToString();
            lock (Lock) return Jobs.FirstOrDefault(j => j.ClientJobId == id || j.JobId == id);
        }

        // ---- resources (multipart blocks, assembled once all have arrived) ----

        private string ResourceDir(Guid id) => Path.Combine(StateDir, "resources", id.ToString());

        public ResourceData FindResource(Guid id)
            => Read<ResourceData>(Path.Combine(ResourceDir(id), "resource.json"));

        public string ResourceFile(Guid id) => Path.Combine(ResourceDir(id), "content");

        // Returns an error text, or null when the block is kept.
        public string AddResourceBlock(Guid id, long from, long to, long total, byte[] data, IDictionary<string, string> fields, UserData user)
        {
            fields.TryGetValue("BlockHash", out var blockHash);
            if (from < 0 || to < from || to >= total || data.Length != to - from + 1) return "block_range_mismatch";
            if (!string.Equals(blockHash, Sha256(data), StringComparison.OrdinalIgnoreCase)) return "block_hash_mismatch";
            lock (Lock)
            {
                var dir = ResourceDir(id);
                var blocks = Path.Combine(dir, "blocks");
                Directory.CreateDirectory(blocks);
                var resource = FindResource(id) ?? new ResourceData { ResourceId = id, UserId = user.UserId };
                if (resource.Complete) return null;
                resource.FileName = fields.TryGetValue("FileName", out var v) ? v : resource.FileName;
                resource.FileExtension = fields.TryGetValue("FileExtension", out v) ? v : resource.FileExtension;
                resource.FileContentType = fields.TryGetValue("FileContentType", out v) ? v : resource.FileContentType;
                resource.FileHash = fields.TryGetValue("FileHash", out v) ? v : resource.FileHash;
                resource.BlockCount = fields.TryGetValue("BlockCount", out v) && int.TryParse(v, out var n) ? n : resource.BlockCount;
                resource.Size = total;
                resource.Updated = DateTime.UtcNow;
                File.WriteAllBytes(Path.Combine(blocks, $"{from:D15}-{to:D15}"), data);

                // Complete once the kept blocks cover 0..total-1 without a gap.
                var parts = Directory.GetFiles(blocks).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal)
                    .Select(x => (From: long.Parse(x.Split('-')[0]), To: long.Parse(x.Split('-')[1]), Name: x)).ToList();
                long next = 0;
                var chain = new List<string>();
                foreach (var part in parts.Where(p => p.From == next))
                {
                    chain.Add(part.Name);
                    next = part.To + 1;
                }

                string error = null;
                if (next == total)
                {
                    var content = chain.SelectMany(c => File.ReadAllBytes(Path.Combine(blocks, c))).ToArray();
                    if (string.Equals(Sha256(content), resource.FileHash, StringComparison.OrdinalIgnoreCase))
                    {
                        File.WriteAllBytes(ResourceFile(id), content);
                        resource.Complete = true;
                    }
                    else error = "file_hash_mismatch";

                    Directory.Delete(blocks, true);
                }

                File.WriteAllText(Path.Combine(dir, "resource.json"), JsonSerializer.Serialize(resource, Json));
                return error;
            }
        }

        // ---- reports ----

        public List<string> ReportLines(StoredJob stored)
        {
            var job = stored.Job;
            var meta = Get(job, "Metadata");
            var workflow = Workflows.FirstOrDefault(w => w.TemplateId.ToString() == Text(Get(meta, "WorkflowId"))?.ToLowerInvariant());
            var version = workflow?.Versions.FirstOrDefault(v => v.VersionId.ToString() == Text(Get(meta, "WorkflowVersionId"))?.ToLowerInvariant());
            var statusText = Text(Get(meta, "Status"));
            var status = int.TryParse(statusText, out var s) && s >= 0 && s < 4 ? new[] { "Active", "Paused", "Aborted", "Completed" }[s] : statusText;
            var lines = new List<string>
            {
                "# WorkfloPlus job report",
                $"Job: {Text(Get(meta, "JobTitle"))}",
                $"Workflow: {workflow?.Name ?? Text(Get(meta, "WorkflowId"))} {version?.Version}",
                $"Team: {Text(Get(job, "Team"))}",
                $"Status: {status}" + (Text(Get(meta, "AbandonReason")) is string r && r.Length > 0 ? $" ({r})" : ""),
                $"User: {UserById(stored.OwnerId)?.Name ?? stored.OwnerId}",
                $"Created: {Text(Get(meta, "Created"))}   Updated: {Text(Get(meta, "Updated"))}",
                $"Job id: {stored.JobId}   Job instance id: {stored.ClientJobId}",
                "",
                "# Completed steps"
            };
            var steps = Steps(job, "CompletedSteps").Select(x => Get(x, "SingleStep") ?? Get(x, "ReportStep"))
                .OrderBy(x => int.TryParse(Text(Get(x, "StepNumber")), out var number) ? number : 0).ToList();
            if (steps.Count == 0) lines.Add("(none)");
            foreach (var step in steps)
            {
                lines.Add($"{Text(Get(step, "StepNumber"))}. {Text(Get(step, "StepTitle"))} [{Text(Get(step, "StepType"))}]  completed {Text(Get(step, "Completed"))} by {Text(Get(step, "UserName"))}");
                AddValues(lines, step, "   ");
                if (Text(Get(step, "ConnectionType")) is string c && c.Length > 0) lines.Add($"   Path taken: {c}");
                if (Text(Get(step, "Note")) is string note && note.Length > 0) lines.Add($"   Note: {note}");
                if (Get(step, "LoopIteration") != null) lines.Add($"   Loop iteration: {Text(Get(step, "LoopIteration"))}");
                foreach (var child in (Get(step, "Steps") as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                {
                    lines.Add($"   {Text(Get(child, "StepNumber"))} {Text(Get(child, "StepTitle"))} [{Text(Get(child, "StepType"))}]");
                    AddValues(lines, child, "      ");
                }
            }

            var cancelled = Steps(job, "CancelledSteps").Count();
            if (cancelled > 0) lines.Add($"Cancelled steps: {cancelled}");
            lock (Lock)
                foreach (var approval in Approvals.Where(a => a.JobId == stored.ClientJobId))
                    lines.Add($"Approval of \"{approval.StepTitle}\": " + (approval.Cancelled ? "cancelled" : approval.ApprovalDecision == null ? "pending"
                        : (approval.ApprovalDecision.Value ? "approved" : "rejected") + $" by {approval.ApproverName}: {approval.ApproverComment}"));
            lines.Add("");
            lines.Add($"Generated {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC by the WorkfloPlus server stand-in.");
            return lines;
        }

        private void AddValues(List<string> lines, JsonNode step, string indent)
        {
            var values = (Get(step, "Values") as JsonArray)?.Select(Text).Where(x => !string.IsNullOrEmpty(x)).ToList();
            if (values?.Count > 0) lines.Add($"{indent}Answer: {string.Join(", ", values)}");
            foreach (var id in (Get(step, "ValueResourceIds") as JsonArray)?.Select(Text) ?? Enumerable.Empty<string>())
            {
                var resource = Guid.TryParse(id, out var guid) ? FindResource(guid) : null;
                lines.Add(resource?.Complete == true
                    ? $"{indent}File: {resource.FileName} ({resource.FileContentType}, {resource.Size} bytes, resource {id})"
                    : $"{indent}File: resource {id} (not uploaded yet)");
            }
        }

        // A minimal PDF 1.4: Helvetica text, 56 lines a page; "# " lines are headings.
        public static byte[] Pdf(IEnumerable<string> text)
        {
            var lines = text.SelectMany(l => Wrap(l, 95)).ToList();
            var pages = Enumerable.Range(0, Math.Max(1, (lines.Count + 55) / 56)).Select(p => lines.Skip(p * 56).Take(56).ToList()).ToList();
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder("BT 50 800 Td 14 TL\n");
                foreach (var line in page)
                {
                    var heading = line.StartsWith("# ");
                    var shown = new string((heading ? line.Substring(2) : line).Select(ch => ch >= 32 && ch < 127 ? ch : '?').ToArray())
                        .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                    content.Append($"/F1 {(heading ? 13 : 10)} Tf ({shown}) Tj T*\n");
                }

                content.Append("ET");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static IEnumerable<string> Wrap(string line, int width)
        {
            var prefix = new string(' ', line.Length - line.TrimStart().Length) + "  ";
            while (line.Length > width)
            {
                var cut = line.LastIndexOf(' ', width);
                if (cut <= prefix.Length) cut = width;
                yield return line.Substring(0, cut);
                line = prefix + line.Substring(cut).TrimStart();
            }

            yield return line;
        }
    }
}
