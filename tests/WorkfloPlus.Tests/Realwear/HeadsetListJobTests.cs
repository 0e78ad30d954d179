// The headset app's dashboard and list screens run as a person runs them: the app in the device host
// against the server stand-in, signed in by a device code approved at the server's /device page, then
// driven by voice commands (taps on the controls that carry them).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;

namespace WorkfloPlus.Tests.Realwear
{
    /// <summary>
    /// Runs the dashboard and list screens through Person, which starts the headset app in the
    /// device host and completes device-code sign-in before a test's script begins. Every script
    /// line waits until it has an effect: see lines ask for the screen until their text appears,
    /// and other commands are retried while the host answers with an error. Do returns the output
    /// of each show in script order. ServerJobs polls the server's jobs.json for effects the
    /// headset uploads in the background. The job details tests reuse Person.
    /// </summary>
    public class HeadsetListJobTests
    {
        /// <summary>
        /// The owner ids of the two test accounts, compared against OwnerId in the server's jobs.
        /// </summary>
        private const string Alice = "10000000-0000-4000-8000-000000000001";
        private const string Bob = "10000000-0000-4000-8000-000000000002";

        /// <summary>
        /// A scanned workflow link opens a job for that workflow, while a code that is not a
        /// workflow link brings up an alert on the dashboard.
        /// </summary>
        [Fact]
        public void Scanning_a_workflow_code_starts_its_job_and_an_unknown_code_shows_the_alert()
        {
            using var server = new StandInServer();
            using var headset = new Person(server);

            var shows = headset.Do(@"tap Scan Code
                scan workfloplus://workflow/20000000-0000-4000-8000-000000000002?title=Pump%20gauge
                see Pump gauge
                show
                tap Dashboard
                tap Scan Code
                scan hello-world
                see Unable to Launch Job
                show");

            // The details screen offers Resume Job, so scanning the link has already started the
            // job.
            Assert.Contains("screen: JobDetailsActivity", shows[0]);
            Assert.Contains("label_job_template TextView \"Template: Quick check\"", shows[0]);
            Assert.Contains("Button \"Resume Job\"", shows[0]);
            Assert.Contains("screen: LandingActivity", shows[1]);
            Assert.Contains("dialog: AlertDialog title=\"Unable to Launch Job\"", shows[1]);
            Assert.Contains("message=\"The scanned code does not match a job.\"", shows[1]);
        }

        /// <summary>
        /// Starts a Quick check from the workflow list and checks that the server holds one job for
        /// it, owned by the signed-in account.
        /// </summary>
        [Fact]
        public void A_new_job_starts_from_the_workflow_list()
        {
            using var server = new StandInServer();
            using var headset = new Person(server);

            var shows = headset.Do(@"tap New Job
                see Quick check
                show
                tap Quick check
                tap Start Job
                see Check the gauge
                show");

            // Icon numbering starts at one for list position 0, which matches the "Select Item N"
            // numbering.
            Assert.Contains("[0] image_index ImageButton image=icon_img_one | button_item Button \"All steps\"", shows[0]);
            Assert.Contains("[1] image_index ImageButton image=icon_img_two | button_item Button \"Parts request\"", shows[0]);
            Assert.Contains("[2] image_index ImageButton image=icon_img_three | button_item Button \"Quick check\"", shows[0]);
            Assert.Contains("screen: InJobActivity", shows[1]);
            // Assert.Single fails unless exactly one job exists, and it returns that job for the
            // checks below.
            var job = Assert.Single(headset.ServerJobs(jobs => jobs.Count > 0));
            Assert.Equal(Alice, (string)job["OwnerId"]);
            Assert.Equal("Quick check", (string)job["Job"]["Metadata"]["JobTitle"]);
        }

        /// <summary>
        /// The schedule lists both scheduled jobs, and picking one opens its details and starts a
        /// job that keeps the scheduled title.
        /// </summary>
        [Fact]
        public void The_schedule_lists_the_scheduled_jobs_and_opens_the_picked_one()
        {
            using var server = new StandInServer();
            using var headset = new Person(server);

            var shows = headset.Do(@"tap Show Schedule
                see Monthly valve check
                show
                tap Weekly pump inspection
                see Start Job
                show
                tap Start Job
                see Check the gauge");

            Assert.Contains("screen: ScheduleActivity", shows[0]);
            Assert.Matches("\\[0\\] .*button_item Button \"Weekly pump inspection\" \\| label_item_detail TextView \"\\S+\"", shows[0]);
            Assert.Matches("\\[1\\] .*button_item Button \"Monthly valve check\" \\| label_item_detail TextView \"\\S+\"", shows[0]);
            Assert.Contains("label_job_title TextView \"Weekly pump inspection\"", shows[1]);
            Assert.Contains("label_job_scheduled TextView \"Scheduled: ", shows[1]);
            Assert.Equal("Weekly pump inspection", (string)Assert.Single(headset.ServerJobs(jobs => jobs.Count > 0))["Job"]["Metadata"]["JobTitle"]);
        }

        [Fact]
        public void A_scheduled_job_started_after_the_location_prompt_keeps_its_title()
        {
            using var server = new StandInServer();
            // The host is started with fine location listed in ANDROID_DENIED_PERMISSIONS, so
            // starting the job goes through the location prompt with the permission refused.
            using var headset = new Person(server, new Dictionary<string, string> { ["ANDROID_DENIED_PERMISSIONS"] = "android.permission.ACCESS_FINE_LOCATION" });

            headset.Do(@"tap Show Schedule
                tap Weekly pump inspection
                see Start Job
                tap Start Job
                see Check the gauge");

            Assert.Equal("Weekly pump inspection", (string)Assert.Single(headset.ServerJobs(jobs => jobs.Count > 0))["Job"]["Metadata"]["JobTitle"]);
        }

        /// <summary>
        /// Leaving a started job with back pauses it. My jobs then lists it as Paused, and its
        /// details offer Resume Job.
        /// </summary>
        [Fact]
        public void My_jobs_list_shows_a_paused_job_that_opens_to_resume()
        {
            using var server = new StandInServer();
            using var headset = new Person(server);

            var shows = headset.Do(@"tap New Job
                tap Quick check
                tap Start Job
                see Check the gauge
                back
                tap Dashboard
                tap Show Jobs
                see Paused
                show
                tap Quick check
                see Resume Job
                show");

            Assert.Contains("screen: JobListActivity", shows[0]);
            Assert.Contains("list_recyclerview RecyclerView 1 items", shows[0]);
            Assert.Contains("[0] image_index ImageButton image=icon_img_one | button_item Button \"Quick check\" | label_item_detail TextView \"Paused\"", shows[0]);
            Assert.Contains("label_job_status TextView \"Paused ", shows[1]);
        }

        /// <summary>
        /// Finishing a Quick check puts it in Job History as Completed.
        /// </summary>
        [Fact]
        public void Job_history_lists_a_finished_job()
        {
            using var server = new StandInServer();
            using var headset = new Person(server);

            var shows = headset.Do(@"tap New Job
                tap Quick check
                tap Start Job
                see Check the gauge
                tap Next Step
                tap Yes
                see Finished
                tap Next Step
                tap Job History
                see Completed
                show");

            Assert.Contains("screen: JobHistoryActivity", shows[0]);
            Assert.Contains("list_recyclerview RecyclerView 1 items", shows[0]);
            Assert.Contains("[0] image_index ImageButton image=icon_img_one | button_item Button \"Quick check\" | label_item_detail TextView \"Completed\"", shows[0]);
        }

        /// <summary>
        /// The transfer list is paged. Picking a user asks for confirmation, after which the job
        /// belongs to that user and leaves the sender's list.
        /// </summary>
        [Fact]
        public void A_job_transfers_to_a_user_picked_from_the_paged_user_list()
        {
            using var server = new StandInServer();
            using var headset = new Person(server);

            var shows = headset.Do(@"tap New Job
                tap Quick check
                tap Start Job
                see Check the gauge
                back
                tap Dashboard
                tap Show Jobs
                tap Quick check
                tap Transfer Job
                see bob
                show
                tap bob
                show
                tap Confirm
                see You have no jobs yet.
                show");

            Assert.Contains("screen: TransferJobActivity", shows[0]);
            Assert.Contains("[0] image_index ImageButton image=icon_img_one | button_user Button \"bob\"", shows[0]);
            // A user who is not on the first page of the list does not appear in the first show.
            Assert.DoesNotContain("\"carol\"", shows[0]);
            Assert.Contains("message=\"Are you sure you want to assign this job to bob?\"", shows[1]);
            Assert.Contains("screen: JobListActivity", shows[2]);
            // Waits until a job is owned by the Bob id. Single also checks that the transferred
            // job is the only one on the server.
            Assert.Equal(Bob, (string)Assert.Single(headset.ServerJobs(jobs => jobs.Any(j => (string)j["OwnerId"] == Bob)))["OwnerId"]);
        }

        /// <summary>
        /// A person with the headset: the app started in the device host over a fresh app data folder
        /// against the server, signed in as alice (the device code shown is approved at /device). Each
        /// action waits, as a person would, until what it names is on the screen.
        /// </summary>
        internal sealed class Person : IDisposable
        {
            /// <summary>
            /// The number of seconds Until waits before failing the test with the whole transcript.
            /// </summary>
            private const int Patience = 30;
            private readonly StandInServer _server;
            /// <summary>
            /// Person creates and disposes its own app data folder, so each Person starts the app
            /// with no saved state.
            /// </summary>
            private readonly TempFolder _data = new TempFolder();
            private readonly List<string> _output = new List<string>();
            private readonly Process _host;

            /// <summary>
            /// Order matters here: the server preference and the environment are set before the
            /// host starts, and sign-in is complete before the constructor returns, so every script
            /// starts on the dashboard.
            /// </summary>
            public Person(StandInServer server, IDictionary<string, string> environment = null)
            {
                _server = server;
                DeviceHost.SetPreference(_data.Path, "ServerUrlOverride", server.BaseUrl);
                var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
                {
                    RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
                };
                new[] { Repo.Built(Path.Combine("stubs", "AndroidHost"), "AndroidHost.dll"), "--app", Repo.Built(DeviceHost.Headset, DeviceHost.Headset + ".dll"), "--data", _data.Path }
                    .ToList().ForEach(start.ArgumentList.Add);
                // The caller's variables are applied after this one, so a test can replace any of
                // them.
                start.Environment["WORKFLOPLUS_SERVER"] = server.BaseUrl;
                foreach (var variable in environment ?? new Dictionary<string, string>())
                {
                    start.Environment[variable.Key] = variable.Value;
                }

                _host = Process.Start(start);
                _host.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_output) _output.Add(e.Data); };
                _host.ErrorDataReceived += (s, e) => { };
                _host.BeginOutputReadLine();
                _host.BeginErrorReadLine();

                See("ButtonSignIn");
                Send("tap ButtonSignIn");
                // See returns the screen that contained the label, and the device code is read
                // from it.
                var code = Regex.Match(See("LabelDeviceCode"), "LabelDeviceCode TextView \"([A-Z0-9-]+)\"").Groups[1].Value;
                using var http = new HttpClient();
                // Approving the code at the server's device endpoint signs the headset in once the
                // app next checks. The landing screen below shows that it has.
                var approval = http.PostAsync(server.BaseUrl + "device", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["code"] = code, ["username"] = "alice", ["password"] = "alice-pw"
                })).Result;
                Assert.Equal(HttpStatusCode.OK, approval.StatusCode);
                See("screen: LandingActivity");
            }

            public string DataFolder => _data.Path;

            /// <summary>
            /// Runs the actions (host commands, one a line; `see TEXT` waits until the screen shows TEXT);
            /// returns what each `show` showed.
            /// </summary>
            public List<string> Do(string script)
            {
                var shows = new List<string>();
                // Lines are trimmed and blank lines dropped, so the indentation of the verbatim
                // scripts does not matter.
                foreach (var line in script.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
                {
                    if (line == "show")
                        shows.Add(Send("show"));
                    else if (line.StartsWith("see "))
                        See(line.Substring(4));
                    else
                        Until(() => Send(line), output => !output.Contains("error: "), line);
                }

                // A "crash:" line anywhere in the output fails the script, even if every wait
                // succeeded.
                lock (_output) Assert.DoesNotContain(_output, l => l.StartsWith("crash:"));
                return shows;
            }

            /// <summary>The jobs the server holds, once they meet the condition.</summary>
            public JArray ServerJobs(Func<JArray, bool> condition)
            {
                var file = _server.State.File("jobs.json");
                // A missing jobs.json counts as an empty list, so a condition such as Count > 0
                // keeps the wait going until the first upload.
                return Until(() => File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray(), condition, "the server's jobs");
            }

            public void Dispose()
            {
                if (!_host.HasExited)
                {
                    // Asks the host to quit and kills it along with its children if it has not
                    // exited within 10 seconds.
                    _host.StandardInput.WriteLine("quit");
                    if (!_host.WaitForExit(10000))
                        _host.Kill(true);
                }

                _host.Dispose();
                _data.Dispose();
            }

            /// <summary>
            /// Asks for the screen until it contains the text, then returns that screen's output.
            /// </summary>
            private string See(string text) => Until(() => Send("show"), screen => screen.Contains(text), "to see " + text);

            /// <summary>One command, and what the host printed by the time it settled.</summary>
            private string Send(string command)
            {
                int from;
                // The output count taken before writing marks where this command's output starts.
                lock (_output) from = _output.Count;
                _host.StandardInput.WriteLine(command);
                // The extra "wait 0" command works as an end marker: its echo "> wait 0" follows
                // everything the first command printed.
                _host.StandardInput.WriteLine("wait 0");
                return Until(() =>
                {
                    lock (_output)
                    {
                        var end = _output.FindIndex(from, l => l == "> wait 0");
                        return end < 0 ? null : string.Join("\n", _output.Skip(from).Take(end - from));
                    }
                }, output => output != null, command);
            }

            private T Until<T>(Func<T> get, Func<T, bool> done, string what)
            {
                var watch = Stopwatch.StartNew();
                // get is called once before each check. The value that satisfies done is returned,
                // so callers receive the output that met their condition.
                for (var value = get(); ; value = get())
                {
                    if (done(value))
                        return value;
                    // Once Patience seconds have passed, the test fails with what was awaited and
                    // the host's whole output.
                    lock (_output) Assert.True(watch.Elapsed < TimeSpan.FromSeconds(Patience), $"waited for {what}:\n{string.Join("\n", _output)}");
                    Thread.Sleep(200);
                }
            }
        }
    }
}
