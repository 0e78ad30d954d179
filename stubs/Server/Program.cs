// Stand-in for the WorkfloPlus server and its identity provider: every call the phone and headset
// apps make (sign-in, settings, workflows, jobs, schedules, resources, reports, collections,
// approvals, choice lists), served from a data folder, keeping what the apps post.
//   dotnet Server.dll [--port 5080] [--data <folder>] [--state <folder>] [--reset]
// --data: the team, users, workflows ... (default: the shipped Data next to Server.dll; only read).
// --state: where posted jobs, resources, status changes and tokens are kept
//          (default: <temp>/workfloplus-server-<port>); --reset empties it first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WorkfloPlus.StandIn.Server;

string Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
var port = int.Parse(Arg("--port") ?? "5080");
var dataDir = Path.GetFullPath(Arg("--data") ?? Path.Combine(AppContext.BaseDirectory, "Data"));
var stateDir = Path.GetFullPath(Arg("--state") ?? Path.Combine(Path.GetTempPath(), $"workfloplus-server-{port}"));
if (args.Contains("--reset") && Directory.Exists(stateDir)) Directory.Delete(stateDir, true);
var store = new Store(dataDir, stateDir);

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
builder.Logging.ClearProviders().AddConsole().SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
    o.SerializerOptions.WriteIndented = true;
});
var app = builder.Build();
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

// ---- helpers ----
string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
IResult Error(int status, string error, string description = null)
    => Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description ?? error }, statusCode: status);
// The signed-in user of the request's bearer token, or why not (401 = no valid token, 403 = not allowed).
IResult Need(HttpContext ctx, out UserData user, string scope = null, bool executor = false)
{
    var header = ctx.Request.Headers.Authorization.ToString();
    user = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.ValidateAccessToken(header.Substring(7).Trim()) : null;
    if (user == null || user.Locked) return Error(401, "invalid_token", "A valid bearer token is required");
    if (scope != null && !user.HasScope(scope)) return Error(403, "insufficient_scope", $"The token lacks the scope {scope}");
    if (executor && !user.Executor) return Error(403, "forbidden", "The user does not have the executor permission");
    return null;
}
async Task<JsonObject> Body(HttpRequest request)
{
    try { return await JsonSerializer.DeserializeAsync<JsonObject>(request.Body, Store.Json); }
    catch (JsonException) { return null; }
}
// A download URL that works without a token (Android's DownloadManager sends none).
string KeyedUrl(HttpRequest r, string path) => $"{Base(r)}{path}?key={store.UrlKey(path)}";
bool HasUrlKey(HttpRequest r) => r.Query["key"].ToString() == store.UrlKey(r.Path.Value);
string OneOf(string value, params string[][] names)
{
    if (int.TryParse(value, out var number)) return number >= 0 && number < names.Length ? names[number][0] : null;
    return names.FirstOrDefault(n => n.Contains(value ?? "", StringComparer.OrdinalIgnoreCase))?[0];
}
WorkflowData Workflow(UserData user, Guid id) => store.WorkflowsFor(user).FirstOrDefault(w => w.TemplateId == id);
object MyWorkflow(HttpRequest r, WorkflowData w, VersionData v) => new
{
    w.TemplateId, w.Name,
    WorkflowVersion = new { v.VersionId, v.Version, v.Description, FileSizeInBytes = store.WorkflowZip(v, Base(r)).LongLength, v.LastUpdated, v.UploadedBy, v.Author }
};
IEnumerable<ScheduledJobData> MyScheduledJobs(UserData user) => store.ScheduledJobs.Where(j => j.AssignedUserIds?.Contains(user.UserId) == true);
string Page(string title, string body) => $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>";

// ---- identity provider ----

app.MapGet("/.well-known/openid-configuration", (HttpRequest r) => Results.Json(new
{
    issuer = Base(r), token_endpoint = Base(r) + "/connect/token",
    grant_types_supported = new[] { "password", "external", "device_code", "refresh_token" },
    ServiceBase = Base(r), HMTDemoEndpoint = Base(r) + "/api/demo/token", HMTRealwearDeviceCodeEntryUrl = Base(r) + "/device"
}));

app.MapGet("/api/team/public/{team}", (string team) =>
{
    if (!store.IsTeam(team)) return Error(404, "missing_team", $"No team named {team}");
    var config = JsonNode.Parse(store.Team.Public?.ToJsonString() ?? "{}").AsObject();
    config["Name"] = store.Team.Name;
    return Results.Json(config);
});

app.MapPost("/connect/token", async (HttpContext ctx) =>
{
    if (!ctx.Request.HasFormContentType) return Error(400, "invalid_request", "Expected a form");
    var form = await ctx.Request.ReadFormAsync();
    string F(string key) => form[key].ToString();
    var issuer = Base(ctx.Request);
    UserData user;
    switch (F("grant_type"))
    {
        case "password":
            if (!store.IsTeam(F("team"))) return Error(500, "server_error", "missing_team");
            if (store.Team.Public?["LocalOptions"] == null) return Error(500, "server_error", "missing_team_options");
            user = store.FindUser(F("username"));
            if (user == null) return Error(400, "invalid_grant", "invalid_username_or_password");
            if (user.Locked) return Error(500, "server_error", "user_locked");
            if (user.Password == null) return Error(500, "server_error", "no_password");
            if (!Store.PasswordMatches(user, F("password"))) return Error(400, "invalid_grant", "invalid_username_or_password");
            return Results.Json(store.IssueTokens(user, issuer, F("client_id")));
        case "external":
            if (!store.IsTeam(F("team"))) return Error(500, "server_error", "missing_team");
            var options = new Dictionary<string, string>
                { ["GoogleOAuthProvider"] = "GoogleOptions", ["MicrosoftOAuthProvider"] = "AzureOptions", ["Auth0OAuthProvider"] = "Auth0Options" };
            if (!options.TryGetValue(F("provider"), out var option) || store.Team.Public?[option] == null)
                return Error(400, "invalid_grant", "provider_not_enabled");
            var email = store.ValidateIdToken(F("token"), F("provider"));
            if (email == null) return Error(400, "invalid_grant", "invalid_id_token");
            user = store.FindUser(email);
            if (user == null) return Error(500, "server_error", "missing_user");
            if (user.Locked) return Error(500, "server_error", "user_locked");
            return Results.Json(store.IssueTokens(user, issuer, F("client_id")));
        case "device_code":
            DeviceSession session;
            lock (store.Lock) store.DeviceSessions.TryGetValue(Guid.TryParse(F("sessionId"), out var sid) ? sid : Guid.Empty, out session);
            if (session == null || session.Used) return Error(400, "invalid_grant", "unknown_session");
            if (session.Expires < DateTime.UtcNow) return Error(400, "expired_token", "expired_token");
            if (session.UserId == null) return Error(400, "authorization_pending", "authorization_pending");
            lock (store.Lock) session.Used = true;
            return Results.Json(store.IssueTokens(store.UserById(session.UserId), issuer, F("client_id")));
        case "refresh_token":
            var refresh = store.TakeRefreshToken(F("refresh_token"));
            user = refresh == null ? null : store.UserById(refresh.UserId);
            if (user == null || user.Locked) return Error(400, "invalid_grant", "invalid_refresh_token");
            return Results.Json(store.IssueTokens(user, issuer, refresh.ClientId));
        default:
            return Error(400, "unsupported_grant_type", $"grant_type {F("grant_type")} is not supported");
    }
});

// The headset's demo sign-in (OpenIdConfiguration.HMTDemoEndpoint).
app.MapPost("/api/demo/token", (HttpRequest r) =>
{
    var demo = store.FindUser(store.Team.DemoUser ?? "");
    return demo == null ? Error(404, "not_found", "No demo account") : Results.Json(store.IssueTokens(demo, Base(r), null));
});

// The id token a sign-in stand-in (Google, Microsoft, Auth0) gets for an account and hands to the app.
app.MapPost("/idp/token", async (HttpRequest r) =>
{
    var form = r.HasFormContentType ? await r.ReadFormAsync() : null;
    var provider = OneOf(form?["provider"].ToString(), new[] { "GoogleOAuthProvider", "Google" },
        new[] { "MicrosoftOAuthProvider", "Microsoft", "Azure" }, new[] { "Auth0OAuthProvider", "Auth0" });
    var email = form?["email"].ToString();
    if (provider == null || string.IsNullOrEmpty(email)) return Error(400, "invalid_request", "provider and email are required");
    // Google, Microsoft and Auth0 give an id token only after the account holder signs in. This
    // one is issued for any e-mail given, and no password is asked.
    return Results.Json(new { id_token = store.IssueIdToken(provider, email, Base(r) + "/idp") });
});

// Device code sign-in: the headset creates a session and polls it; a person approves the code at /device.
app.MapPost("/api/devicecode/{sessionId:guid}", (Guid sessionId) =>
{
    var session = store.CreateDeviceSession(sessionId);
    return Results.Json(new { Token = session.Code, ExpiresIn = ((int)Math.Ceiling((session.Expires - DateTime.UtcNow).TotalMinutes)).ToString() });
});

app.MapGet("/api/devicecode/{sessionId:guid}", (Guid sessionId) =>
{
    DeviceSession session;
    lock (store.Lock) store.DeviceSessions.TryGetValue(sessionId, out session);
    if (session == null) return Results.NotFound();
    if (session.Used || session.Expires < DateTime.UtcNow) return Results.StatusCode(410);
    return session.UserId == null ? Results.StatusCode(202) : Results.NoContent();
});

app.MapGet("/device", (HttpRequest r) => Results.Content(Page("Sign in a headset",
    "<form method=\"post\" action=\"/device\"><p>Code shown on the headset: <input name=\"code\" value=\"" +
    System.Net.WebUtility.HtmlEncode(r.Query["code"].ToString()) + "\"></p><p>User name or e-mail: <input name=\"username\"></p>" +
    "<p>Password: <input name=\"password\" type=\"password\"></p><p><button type=\"submit\">Sign in the headset</button></p></form>"), "text/html"));

app.MapPost("/device", async (HttpRequest r) =>
{
    var form = r.HasFormContentType ? await r.ReadFormAsync() : null;
    var session = store.FindDeviceSessionByCode(form?["code"].ToString());
    if (session == null) return Results.Content(Page("Unknown or expired code", "<p><a href=\"/device\">Try again</a></p>"), "text/html", null, 400);
    var user = store.FindUser(form["username"].ToString());
    if (user == null || user.Locked || !Store.PasswordMatches(user, form["password"].ToString()))
        return Results.Content(Page("Wrong user name or password", "<p><a href=\"/device\">Try again</a></p>"), "text/html", null, 400);
    lock (store.Lock) session.UserId = user.UserId;
    return Results.Content(Page("Headset signed in", $"<p>The headset will continue as {System.Net.WebUtility.HtmlEncode(user.Name)}.</p>"), "text/html");
});

app.MapGet("/api/user/permissions", (HttpContext ctx) =>
    Need(ctx, out var user) ?? Results.Json(new Dictionary<string, bool> { ["executor"] = user.Executor }));

// ---- team, workflows ----

app.MapGet("/teamsettings/v1/", (HttpContext ctx) => Need(ctx, out _) ?? Results.Json(store.Team.Settings ?? new JsonObject()));

app.MapGet("/workflows/v1/my", (HttpContext ctx) =>
    Need(ctx, out var user) ?? Results.Json(store.WorkflowsFor(user).Select(w => MyWorkflow(ctx.Request, w, Store.Latest(w))).ToList()));

app.MapGet("/workflows/v1/{jobId:guid}/users/all", (HttpContext ctx, Guid jobId) =>
{
    if (Need(ctx, out var user) is IResult denied) return denied;
    var workflow = Workflow(user, jobId);
    if (workflow == null) return Error(404, "not_found", "No such workflow");
    return Results.Json(store.Users.Where(u => u.Executor && !u.Locked && (workflow.UserIds == null || workflow.UserIds.Contains(u.UserId)))
        .Select(u => new { u.UserId, u.Username }).ToList());
});

app.MapGet("/workflows/v1/{jobId:guid}/{versionId:guid}", (HttpContext ctx, Guid jobId, Guid versionId) =>
{
    if (Need(ctx, out var user) is IResult denied) return denied;
    var workflow = Workflow(user, jobId);
    var version = workflow?.Versions.FirstOrDefault(v => v.VersionId == versionId);
    return version == null ? Error(404, "not_found", "No such workflow version") : Results.Json(MyWorkflow(ctx.Request, workflow, version));
});

app.MapGet("/workflows/v1/{jobId:guid}/{versionId:guid}/download", (HttpContext ctx, Guid jobId, Guid versionId) =>
{
    var keyed = HasUrlKey(ctx.Request);
    UserData user = null;
    if (!keyed && Need(ctx, out user) is IResult denied) return denied;
    var workflow = keyed ? store.Workflows.FirstOrDefault(w => w.TemplateId == jobId) : Workflow(user, jobId);
    var version = workflow?.Versions.FirstOrDefault(v => v.VersionId == versionId);
    if (version == null) return Error(404, "not_found", "No such workflow version");
    if (string.Equals(ctx.Request.Query["Geturlonly"], "true", StringComparison.OrdinalIgnoreCase))
        return Results.Json(KeyedUrl(ctx.Request, ctx.Request.Path.Value));
    return Results.File(store.WorkflowZip(version, Base(ctx.Request)), "application/zip", $"{versionId}.zip");
});

// ---- jobs ----

app.MapGet("/jobs/v1/my", (HttpContext ctx) =>
{
    if (Need(ctx, out var user, Store.ScopeJobRead) is IResult denied) return denied;
    lock (store.Lock) return Results.Json(store.Jobs.Where(j => j.OwnerId == user.UserId).Select(j => j.Job).ToList(), Store.Json);
});

app.MapPost("/jobs/v1/basicSync", async (HttpContext ctx) =>
{
    if (Need(ctx, out var user, executor: true) is IResult denied) return denied;
    var job = await Body(ctx.Request);
    var problem = job == null ? "The body must be a JSON job" : Store.CheckJob(job);
    if (problem != null) return Error(400, "invalid_job", problem);
    var stored = store.SaveJob(job, user);
    return Results.Json(new { stored.JobId, stored.ClientJobId });
});

app.MapPost("/jobs/v1/{jobInstanceId}/assign/{userId}", (HttpContext ctx, string jobInstanceId, string userId) =>
{
    if (Need(ctx, out _, executor: true) is IResult denied) return denied;
    var stored = store.FindJob(jobInstanceId);
    var target = store.UserById(userId);
    if (stored == null || target == null) return Error(404, "not_found", stored == null ? "No such job" : "No such user");
    lock (store.Lock)
    {
        stored.OwnerId = target.UserId;
        ((JsonObject)Store.Get(stored.Job, "Metadata"))["UserId"] = target.UserId;
        store.SaveJobs();
    }

    return Results.Ok();
});

// Suggestions from what the user has run (share of their jobs) and from their open scheduled tasks.
app.MapGet("/suggestions/v1/nextworkflowsuggestions", (HttpContext ctx) =>
{
    if (Need(ctx, out var user, Store.ScopeJobRead) is IResult denied) return denied;
    var allowed = store.WorkflowsFor(user).ToDictionary(w => w.TemplateId);
    var suggestions = new Dictionary<Guid, object>();
    lock (store.Lock)
    {
        foreach (var task in MyScheduledJobs(user).Where(j => j.State != "Abandon")
                     .SelectMany(j => j.Tasks.Select(t => (Job: j, Task: t))).Where(x => x.Task.State != "Complete" && x.Task.State != "Abandon"))
            if (Guid.TryParse(task.Task.ArtifactId, out var id) && allowed.TryGetValue(id, out var w) && !suggestions.ContainsKey(id))
                suggestions[id] = new { WorkflowTitle = w.Name, WorkflowId = id, Probability = 1.0, Reason = $"Scheduled: {task.Job.Name}",
                    Metadata = new Dictionary<string, string> { ["ScheduledJobId"] = task.Job.JobId, ["ScheduledTaskId"] = task.Task.TaskId } };
        var mine = store.Jobs.Where(j => j.OwnerId == user.UserId).Select(j => Store.Text(Store.Get(Store.Get(j.Job, "Metadata"), "WorkflowId")))
            .Where(x => Guid.TryParse(x, out _)).Select(Guid.Parse).ToList();
        foreach (var group in mine.GroupBy(x => x).OrderByDescending(g => g.Count()))
            if (allowed.TryGetValue(group.Key, out var w) && !suggestions.ContainsKey(group.Key))
                suggestions[group.Key] = new { WorkflowTitle = w.Name, WorkflowId = group.Key, Probability = Math.Round((double)group.Count() / mine.Count, 3),
                    Reason = $"You have run it {group.Count()} time(s)", Metadata = new Dictionary<string, string>() };
    }

    return Results.Json(suggestions.Values.ToList());
});

// ---- scheduled jobs ----

app.MapGet("/scheduledjobs/v1/my", (HttpContext ctx) =>
{
    if (Need(ctx, out var user) is IResult denied) return denied;
    lock (store.Lock) return Results.Json(MyScheduledJobs(user).ToList(), Store.Json);
});

string[][] jobStates = { new[] { "New" }, new[] { "Pending" }, new[] { "Scheduled" }, new[] { "ViewedFirst" }, new[] { "Active" },
    new[] { "ActiveCompletion" }, new[] { "Abandon", "Abandoned" } };
string[][] taskStates = { new[] { "Start", "Running", "Started" }, new[] { "Pause", "Paused" }, new[] { "Complete", "Completed" }, new[] { "Abandon", "Abandoned" } };

app.MapPost("/scheduledjobs/v1/{scheduledJobId}/status", async (HttpContext ctx, string scheduledJobId) =>
{
    if (Need(ctx, out var user, executor: true) is IResult denied) return denied;
    var body = await Body(ctx.Request);
    var state = OneOf(Store.Text(Store.Get(body, "State")), jobStates);
    if (state == null) return Error(400, "invalid_state", "State must be a ScheduledJobState");
    lock (store.Lock)
    {
        var job = MyScheduledJobs(user).FirstOrDefault(j => j.JobId == scheduledJobId);
        if (job == null) return Error(404, "not_found", "No such scheduled job");
        job.State = state;
        job.Updated = DateTime.TryParse(Store.Text(Store.Get(body, "Updated")), null, System.Globalization.DateTimeStyles.RoundtripKind, out var t) ? t : DateTime.UtcNow;
        store.SaveScheduledJobs();
        return Results.Json(job, Store.Json);
    }
});

app.MapPost("/scheduledjobs/v1/{scheduledJobId}/tasks/{taskArtifactId}/status", async (HttpContext ctx, string scheduledJobId, string taskArtifactId) =>
{
    if (Need(ctx, out var user, executor: true) is IResult denied) return denied;
    var body = await Body(ctx.Request);
    var state = OneOf(Store.Text(Store.Get(body, "state")), taskStates);
    if (state == null) return Error(400, "invalid_state", "state must be a ScheduledTaskState");
    var clientJobId = Store.Text(Store.Get(body, "clientJobId"));
    lock (store.Lock)
    {
        var tasks = MyScheduledJobs(user).FirstOrDefault(j => j.JobId == scheduledJobId)?.Tasks
            .Where(t => t.ArtifactId == taskArtifactId || t.TaskId == taskArtifactId).ToList();
        var task = tasks?.FirstOrDefault(t => clientJobId != null && t.ClientJobId == clientJobId) ?? tasks?.FirstOrDefault(t => t.ClientJobId == null) ?? tasks?.FirstOrDefault();
        if (task == null) return Error(404, "not_found", "No such scheduled task");
        task.State = state;
        task.ClientJobId = clientJobId ?? task.ClientJobId;
        task.Updated = DateTime.TryParse(Store.Text(Store.Get(body, "updated")), null, System.Globalization.DateTimeStyles.RoundtripKind, out var t) ? t : DateTime.UtcNow;
        store.SaveScheduledJobs();
        return Results.Json(task, Store.Json);
    }
});

// ---- reports, resources ----

app.MapGet("/reports/v1/generate/{jobInstanceId}", (HttpContext ctx, string jobInstanceId) =>
{
    if (Need(ctx, out var user, Store.ScopeReportsRead) is IResult denied) return denied;
    var stored = store.FindJob(jobInstanceId);
    if (stored == null || stored.OwnerId != user.UserId) return Error(404, "not_found", "No such job");
    return Results.File(Store.Pdf(store.ReportLines(stored)), "application/pdf", "Report.pdf");
});

app.MapPost("/resources/v1/{resourceId:guid}", async (HttpContext ctx, Guid resourceId) =>
{
    if (Need(ctx, out var user, executor: true) is IResult denied) return denied;
    if (!ctx.Request.HasFormContentType) return Error(400, "invalid_request", "Expected multipart/form-data");
    var form = await ctx.Request.ReadFormAsync();
    var file = form.Files["file"] ?? form.Files.FirstOrDefault();
    if (file == null) return Error(400, "invalid_request", "No block data");
    using var memory = new MemoryStream();
    await file.CopyToAsync(memory);
    var data = memory.ToArray();
    // Content-Range "bytes from-to/total" (inclusive) on the request, or on the block's part.
    var rangeText = ctx.Request.Headers.ContentRange.ToString();
    if (string.IsNullOrEmpty(rangeText)) rangeText = file.Headers.ContentRange.ToString();
    ContentRangeHeaderValue range = null;
    if (rangeText.Length > 0 && (!ContentRangeHeaderValue.TryParse(rangeText, out range) || range.From == null || range.Length == null))
        return Error(400, "invalid_request", "Content-Range must be bytes from-to/total");
    var fields = form.Keys.ToDictionary(k => k, k => form[k].ToString());
    var error = store.AddResourceBlock(resourceId, range?.From ?? 0, range?.To ?? data.Length - 1, range?.Length ?? data.Length, data, fields, user);
    if (error != null) return Error(400, error);
    return Results.Json(new { ResourceId = resourceId, store.FindResource(resourceId)?.Complete });
});

app.MapGet("/resources/v1/{resourceId:guid}", (HttpContext ctx, Guid resourceId) =>
{
    if (Need(ctx, out _) is IResult denied) return denied;
    var resource = store.FindResource(resourceId);
    return resource?.Complete != true ? Error(404, "not_found", "No such resource, or not all of it has arrived")
        : Results.File(store.ResourceFile(resourceId), resource.FileContentType ?? "application/octet-stream", resource.FileName);
});

// ---- collections, choice lists ----

app.MapGet("/collections/v1/", (HttpContext ctx) =>
{
    if (Need(ctx, out _) is IResult denied) return denied;
    return Results.Json(new
    {
        Collections = store.Collections.Select(c => new
        {
            c.CollectionId, c.Created, c.LastUpdated, c.Name, c.DataLastChanged,
            HeaderNames = File.ReadLines(Path.Combine(dataDir, "collections", c.File)).First().Split(',').Select(h => h.Trim()).ToArray(),
            CsvDownloadUrl = KeyedUrl(ctx.Request, $"/collections/v1/{c.CollectionId}/csv")
        }).ToList()
    });
});

app.MapGet("/collections/v1/{collectionId:guid}/csv", (HttpContext ctx, Guid collectionId) =>
{
    if (!HasUrlKey(ctx.Request) && Need(ctx, out _) is IResult denied) return denied;
    var collection = store.Collections.FirstOrDefault(c => c.CollectionId == collectionId);
    return collection == null ? Error(404, "not_found", "No such collection")
        : Results.File(Path.Combine(dataDir, "collections", collection.File), "text/csv", collection.File);
});

app.MapGet("/lists/v1/{name}", (HttpContext ctx, string name) =>
{
    if (Need(ctx, out _) is IResult denied) return denied;
    if (store.Lists[name] is not JsonObject list) return Error(404, "not_found", $"No list named {name}");
    var q = ctx.Request.Query["q"].ToString();
    var choices = list.Where(c => q.Length == 0 || (c.Key + " " + c.Value?.ToJsonString()).Contains(q, StringComparison.OrdinalIgnoreCase))
        .ToDictionary(c => c.Key, c => c.Value?.DeepClone());
    return Results.Json(new { Choices = choices });
});

// ---- approvals (ApprovalWebApi: /jobs/v1/{jobInstanceId}/approvals[/{approvalId}]) ----

ApprovalData FindApproval(string jobInstanceId, Guid approvalId)
{
    lock (store.Lock) return store.Approvals.FirstOrDefault(a => a.ApprovalId == approvalId && string.Equals(a.JobId, jobInstanceId, StringComparison.OrdinalIgnoreCase));
}

app.MapPost("/jobs/v1/{jobInstanceId}/approvals", async (HttpContext ctx, string jobInstanceId) =>
{
    if (Need(ctx, out var user, executor: true) is IResult denied) return denied;
    var body = await Body(ctx.Request);
    var recipients = (Store.Get(body, "Recipients") as JsonArray)?.Select(Store.Text).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
    if (recipients == null || recipients.Length == 0) return Error(400, "invalid_request", "Recipients are required");
    var approval = new ApprovalData
    {
        ApprovalId = Guid.NewGuid(), JobId = jobInstanceId, Created = DateTime.UtcNow, Recipients = recipients,
        StepId = Store.Text(Store.Get(body, "StepId")), StepTitle = Store.Text(Store.Get(body, "StepTitle")),
        StepDescription = Store.Text(Store.Get(body, "StepDescription")), WorkflowId = Store.Text(Store.Get(body, "WorkflowId")), RequestedBy = user.UserId
    };
    lock (store.Lock)
    {
        store.Approvals.Add(approval);
        store.SaveApprovals();
    }

    return Results.Json(approval);
});

app.MapGet("/jobs/v1/{jobInstanceId}/approvals/{approvalId:guid}", (HttpContext ctx, string jobInstanceId, Guid approvalId) =>
    Need(ctx, out _) ?? (FindApproval(jobInstanceId, approvalId) is ApprovalData a ? Results.Json(a) : Error(404, "not_found", "No such approval")));

app.MapDelete("/jobs/v1/{jobInstanceId}/approvals/{approvalId:guid}", (HttpContext ctx, string jobInstanceId, Guid approvalId) =>
{
    if (Need(ctx, out _, executor: true) is IResult denied) return denied;
    var approval = FindApproval(jobInstanceId, approvalId);
    if (approval == null) return Error(404, "not_found", "No such approval");
    if (approval.ApprovalDecision != null) return Error(409, "already_decided", "The approval has been decided");
    lock (store.Lock)
    {
        approval.Cancelled = true;
        store.SaveApprovals();
    }

    return Results.NoContent();
});

// The approver's side: a recipient (by e-mail or user name) decides. JSON or form: Approved (bool), Comment.
app.MapPost("/jobs/v1/{jobInstanceId}/approvals/{approvalId:guid}/decision", async (HttpContext ctx, string jobInstanceId, Guid approvalId) =>
{
    if (Need(ctx, out var user) is IResult denied) return denied;
    var body = ctx.Request.HasFormContentType
        ? new JsonObject((await ctx.Request.ReadFormAsync()).Select(f => KeyValuePair.Create(f.Key, (JsonNode)JsonValue.Create(f.Value.ToString()))))
        : await Body(ctx.Request);
    var approval = FindApproval(jobInstanceId, approvalId);
    if (approval == null) return Error(404, "not_found", "No such approval");
    if (!approval.Recipients.Any(x => string.Equals(x, user.Email, StringComparison.OrdinalIgnoreCase) || string.Equals(x, user.Username, StringComparison.OrdinalIgnoreCase)))
        return Error(403, "forbidden", "Only a recipient may decide");
    if (approval.Cancelled || approval.ApprovalDecision != null) return Error(409, "closed", "The approval is cancelled or decided");
    if (!bool.TryParse(Store.Text(Store.Get(body, "Approved")), out var approved)) return Error(400, "invalid_request", "Approved must be true or false");
    lock (store.Lock)
    {
        approval.ApprovalDecision = approved;
        approval.ApproverComment = Store.Text(Store.Get(body, "Comment"));
        approval.ApproverName = user.Name;
        approval.ApprovalTime = DateTime.UtcNow;
        store.SaveApprovals();
    }

    return Results.Json(approval);
});

Console.WriteLine($"WorkfloPlus server stand-in on http://127.0.0.1:{port}  team '{store.Team.Name}'  data {dataDir}  state {stateDir}");
app.Run();
