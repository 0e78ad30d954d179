// The phone app's dashboard, run as a person runs it: the app in the device
// host against the server stand-in, by the host's typed actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;

namespace WorkfloPlus.Tests.Phone
{
    public class DashboardJobTests
    {
        [Fact]
        public void Dashboard_lists_suggestions_and_scheduled_jobs_and_a_pull_brings_a_job_the_server_got_meanwhile()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();

            var signedIn = DeviceHost.Run(DeviceHost.Phone, data.Path, PhoneRun.SignIn("alice", "Monthly valve check") + "show", server.BaseUrl);
            PhoneRun.PostJob(server, "alice", "Pump 3 check", PhoneRun.Active);
            var screens = PhoneRun.Screens(DeviceHost.Run(DeviceHost.Phone, data.Path, "show\ntap srlSchedule\nwait 30 \"Pump 3 check\"\nshow", server.BaseUrl));

            Assert.Contains("screen: LandingActivity", signedIn);
            Assert.Equal(new[] { "Suggested Jobs", "Quick check", "All steps", "Scheduled Jobs", "Weekly pump inspection", "Monthly valve check" }, PhoneRun.Names(signedIn, "rvSchedule"));
            Assert.DoesNotContain("label_name TextView \"Pump 3 check\"", screens[0]);
            Assert.Equal(new[] { "Suggested Jobs", "Quick check", "Scheduled Jobs", "Weekly pump inspection", "Monthly valve check", "Existing Jobs", "Pump 3 check" },
                PhoneRun.Names(screens[1], "rvSchedule"));
            Assert.Contains("label_name TextView \"Pump 3 check\" | label_status TextView \"Active ", screens[1]);
        }

        [Fact]
        public void Dashboard_shows_the_data_waiting_to_upload_while_the_server_cannot_be_reached()
        {
            using var data = new TempFolder();
            var server = new StandInServer();
            try
            {
                DeviceHost.RunInParts(DeviceHost.Phone, data.Path, server.BaseUrl, null,
                    (PhoneRun.SignIn("bob", "You have no jobs yet"), () => PhoneRun.Until(() => PhoneRun.WorkflowsDownloaded(data.Path), "the workflow zips")));
            }
            finally
            {
                server.Dispose();
            }

            var screen = DeviceHost.Run(DeviceHost.Phone, data.Path,
                "tap button_no_jobs\nwait 30 \"Quick check\"\nitem listNewJobs 2\nwait 10 buttonStartJob\ntap buttonStartJob\ntap button1\nwait 10 InJobActivity\nback\nwait 30 \"B pending\"\nshow");

            Assert.Matches("label_sync_title TextView \"Sync\" \\| label_sync_text TextView \"[0-9.]+K?B pending\"", screen);
            Assert.Contains("label_name TextView \"Quick check\" | label_status TextView \"Paused ", screen);
            Assert.Equal(new[] { null, "Existing Jobs", "Quick check" }, PhoneRun.Names(screen, "rvSchedule"));
        }

        [Fact]
        public void New_job_list_offers_the_teams_workflows_and_opens_the_chosen_one()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();

            var screens = PhoneRun.Screens(DeviceHost.RunInParts(DeviceHost.Phone, data.Path, server.BaseUrl, null,
                (PhoneRun.SignIn("bob", "You have no jobs yet") + "show", () => PhoneRun.Until(() => PhoneRun.WorkflowsDownloaded(data.Path), "the workflow zips")),
                ("tap button_no_jobs\nshow\nitem listNewJobs 2\nwait 10 buttonStartJob\nshow", null)));

            Assert.Contains("label_no_jobs TextView \"You have no jobs yet.", screens[0]);
            Assert.Contains("screen: NewJobActivity title=\"New Job\"", screens[1]);
            Assert.Equal(new[] { "All steps", "Parts request", "Quick check" }, PhoneRun.Names(screens[1], "listNewJobs", "jobNameLabel"));
            Assert.DoesNotContain("image=notdownloaded", screens[1]);
            Assert.Contains("screen: JobDetailsActivity", screens[2]);
            Assert.Contains("labelTitle TextView \"Quick check\"", screens[2]);
            Assert.Contains("labelVersionValue TextView \"1.1\"", screens[2]);
            Assert.Contains("buttonStartJob Button \"Start Job\"", screens[2]);
        }
    }

    /// <summary>What the phone tests type and read: sign-in, the server's jobs, the screens printed.</summary>
    internal static class PhoneRun
    {
        public const int Active = 0;
        public const int Completed = 3;
        public const string QuickCheck = "20000000-0000-4000-8000-000000000002";
        public const string QuickCheckLatest = "21000000-0000-4000-8000-000000000003";

        /// <summary>A person signing in to team acme (password NAME-pw), then waiting for the dashboard to show the text.</summary>
        public static string SignIn(string user, string shows) =>
            $"tap Button_SignIn\ntype Input_TeamName acme\ntap Button_SignIn\nwait 10 Input_Username\ntype Input_Username {user}\ntype Input_Password {user}-pw\ntap Button_SignIn\nwait 30 \"{shows}\"\n";

        /// <summary>Whether the sign-in's sync has put the team's three workflow zips (named after their version ids) on the device.</summary>
        public static bool WorkflowsDownloaded(string data)
        {
            var files = Path.Combine(data, "external", "Android", "data", "workfloplus.droid", "files");
            return Directory.Exists(files) && Directory.GetFiles(files, "21000000-*").Length == 3;
        }

        /// <summary>Whether the server holds a job under the title that meets the condition (its state folder's jobs.json).</summary>
        public static bool Holds(StandInServer server, string title, Func<JObject, bool> condition) =>
            JArray.Parse(File.ReadAllText(Path.Combine(server.State.Path, "jobs.json"))).OfType<JObject>()
                .Any(j => (string)j["Job"]["Metadata"]["JobTitle"] == title && condition(j));

        /// <summary>A job the server got from another device of the user (POST /jobs/v1/basicSync with the user's token).</summary>
        public static void PostJob(StandInServer server, string user, string title, int status, string workflowId = QuickCheck, string versionId = QuickCheckLatest)
        {
            using var http = new HttpClient { BaseAddress = new Uri(server.BaseUrl) };
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["team"] = "acme", ["username"] = user, ["password"] = user + "-pw", ["client_id"] = "workfloplus-app"
            };
            var token = JObject.Parse(http.PostAsync("connect/token", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
            var job = new JObject
            {
                ["Metadata"] = new JObject
                {
                    ["ClientJobId"] = Guid.NewGuid().ToString(), ["WorkflowId"] = workflowId, ["WorkflowVersionId"] = versionId, ["JobTitle"] = title,
                    ["Status"] = status, ["Created"] = "2024-06-01T09:00:00Z", ["Updated"] = "2024-06-01T10:00:00Z"
                }
            };
            http.PostAsync("jobs/v1/basicSync", new StringContent(job.ToString(), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        /// <summary>The job the server holds under the title (its state folder's jobs.json): owner and the job as last uploaded.</summary>
        public static JObject ServerJob(StandInServer server, string title) =>
            JArray.Parse(File.ReadAllText(Path.Combine(server.State.Path, "jobs.json"))).OfType<JObject>()
                .Single(j => (string)j["Job"]["Metadata"]["JobTitle"] == title);

        /// <summary>
        /// Waits (at most a minute) until the condition holds, as a person would look again. A
        /// condition that cannot be read yet (the server's file missing, half written or without
        /// the job) does not hold yet.
        /// </summary>
        public static void Until(Func<bool> condition, string what)
        {
            for (var watch = System.Diagnostics.Stopwatch.StartNew(); !ConditionHolds(condition); System.Threading.Thread.Sleep(200))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(1), "Waited in vain for " + what);
            }
        }

        private static bool ConditionHolds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is NullReferenceException
                || e is ArgumentException || e is Newtonsoft.Json.JsonException)
            {
                return false;
            }
        }

        /// <summary>What each `show` printed, in order.</summary>
        public static string[] Screens(string output) => output.Split("> show\n").Skip(1).ToArray();

        /// <summary>The texts of a list's rows in a printed screen (the label_name of each row, or the given id).</summary>
        public static string[] Names(string screen, string list, string label = "label_name")
        {
            var rows = screen.Split('\n').SkipWhile(l => !l.TrimStart().StartsWith(list + " ")).Skip(1).TakeWhile(l => l.TrimStart().StartsWith("["));
            return rows.Select(r => r.Split(label + " TextView \"").ElementAtOrDefault(1)?.Split('"')[0]).ToArray();
        }
    }
}
