// The headset app's start, sign-in, dashboard, settings, help and sign-out jobs, run as a person
// runs them: the app in the device host on a RealWear device, voice commands typed as taps, against the
// server stand-in on a free loopback port; a device code is approved on the server's /device page.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;

namespace WorkfloPlus.Tests.Realwear
{
    public class HeadsetSignInJobTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// Alice's and the demo account's user ids, looked for in the server's refresh-tokens.json
        /// to prove which account signed in.
        /// </summary>
        private const string Alice = "10000000-0000-4000-8000-000000000001";
        private const string Demo = "10000000-0000-4000-8000-000000000006";
        /// <summary>
        /// A workflow link passed to the host as the launch intent's data.
        /// </summary>
        private const string QuickCheckLink = "workfloplus://workflow/20000000-0000-4000-8000-000000000002?title=Quick%20check";
        // Start Demo once the login screen offers it, then the dashboard it signs in to.
        private const string StartDemo = "wait 30 ButtonStartDemo\ntap Start Demo\nwait 30 LandingActivity\n";
        private readonly StandInServer _server;

        public HeadsetSignInJobTests(StandInServer server)
        {
            _server = server;
        }

        [Fact]
        public void Launch_opens_the_login_screen_then_the_dashboard_once_signed_in_and_a_link_opens_its_job_details()
        {
            // All three launches use one app data folder. The second proves the sign-in from the
            // first is kept on restart, and the third adds only the link.
            using var data = new TempFolder();
            string first, signedIn, link;
            using (var headset = new Headset(data, _server))
            {
                first = headset.Do("wait 30 ButtonStartDemo\nshow\ntap Start Demo\nwait 30 LandingActivity");
            }

            using (var headset = new Headset(data, _server))
            {
                signedIn = headset.Do("wait 30 LandingActivity\nshow");
            }

            using (var headset = new Headset(data, _server, link: QuickCheckLink))
            {
                link = headset.Do("wait 30 \"Version: 1.1\"\nshow");
            }

            // After limits each check to text printed once the named screen was reached, so a
            // match from an earlier screen can't pass it.
            Assert.Contains("ButtonSignIn Button \"Sign In\"", After(first, "screen: LoginActivity"));
            Assert.Contains("text_view_username TextView \"Demo User\"", After(signedIn, "screen: LandingActivity"));
            Assert.DoesNotContain("LoginActivity", signedIn);
            Assert.Contains("label_job_title TextView \"Quick check\"", After(link, "screen: JobDetailsActivity"));
            Assert.Contains("label_job_version TextView \"Version: 1.1\"", link);
        }

        [Fact]
        public void Sign_in_shows_a_device_code_and_its_address_and_reaches_the_dashboard_once_the_server_approves_it()
        {
            using var data = new TempFolder();
            using var headset = new Headset(data, _server);

            // Group 1 of the match is the four-by-four code. It is approved just as a person would
            // approve it on the server's device page, and the headset then moves on by itself.
            var code = headset.ShowDeviceCode();
            Assert.Equal(HttpStatusCode.OK, Approve(_server, code.Groups[1].Value, "alice", "alice-pw"));
            var signedIn = headset.WaitFor("screen: LandingActivity");

            Assert.Contains($"LabelSignInUrl TextView \"127.0.0.1:{_server.Port}/device\"", code.Value);
            Assert.Contains("LabelDeviceCodeExpiry TextView \"Active for 10 minutes\"", code.Value);
            Assert.Contains("text_view_username TextView \"Alice Archer\"", signedIn);
            // The server recorded a refresh token for Alice's id, so the sign-in went through the
            // device-code grant.
            Assert.Contains(Alice, File.ReadAllText(_server.State.File("refresh-tokens.json")));
        }

        [Fact]
        public void An_expired_device_code_returns_to_the_sign_in_buttons_with_the_expired_message()
        {
            // With DeviceCodeMinutes set to 0 the code is already expired when shown. Approving it
            // gets BadRequest, and the headset reports the expiry.
            using var team = TeamData("\"DeviceCodeMinutes\": 10", "\"DeviceCodeMinutes\": 0");
            using var server = StandInServer.WithData(team.Path);
            using var data = new TempFolder();
            using var headset = new Headset(data, server);

            var code = headset.ShowDeviceCode();
            var expired = headset.WaitFor("dialog: Sign In Failed");

            Assert.Contains("LabelDeviceCodeExpiry TextView \"Active for 0 minutes\"", code.Value);
            Assert.Equal(HttpStatusCode.BadRequest, Approve(server, code.Groups[1].Value, "alice", "alice-pw"));
            Assert.Contains("message=\"Your session has expired. Please sign in again.\"", headset.Do("show"));
            // button1 is Android's id for a dialog's positive button. Dismissing the dialog must
            // lead back to the Sign In button.
            Assert.Contains("ButtonSignIn Button \"Sign In\"", headset.Do("tap button1\nshow"));
            Assert.DoesNotContain("LandingActivity", expired);
        }

        [Fact]
        public void A_code_approved_by_a_user_without_permission_is_refused_with_its_message_and_alice_then_signs_in()
        {
            using var data = new TempFolder();
            using var headset = new Headset(data, _server);

            // Carol's approval succeeds on the server, but the app refuses her for lack of
            // permission. After that dialog, a fresh code is requested for Alice on the same
            // headset.
            Approve(_server, headset.ShowDeviceCode().Groups[1].Value, "carol", "carol-pw");
            headset.WaitFor("dialog: No Permission");
            var refused = headset.Do("show\ntap button1");
            Approve(_server, headset.ShowDeviceCode().Groups[1].Value, "alice", "alice-pw");
            var signedIn = headset.WaitFor("screen: LandingActivity");

            Assert.Contains("message=\"You do not have permission to carry out jobs. Please contact your administrator.\"", refused);
            Assert.Contains("text_view_username TextView \"Alice Archer\"", signedIn);
        }

        [Fact]
        public void Start_demo_signs_in_as_the_demo_account_at_once()
        {
            using var data = new TempFolder();
            using var headset = new Headset(data, _server);

            var screen = headset.Do(StartDemo + "show");

            Assert.Contains("text_view_username TextView \"Demo User\"", After(screen, "screen: LandingActivity"));
            Assert.Contains(Demo, File.ReadAllText(_server.State.File("refresh-tokens.json")));
        }

        [Fact]
        public void The_dashboard_shows_the_user_the_date_the_new_scheduled_job_and_a_finished_job_waiting_to_upload()
        {
            // This test gets a server of its own because it stops it partway; stopping the shared
            // fixture would break the other tests.
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(data, server);

            // Signing in as Alice, the dashboard shows one unseen scheduled job once the count has
            // loaded.
            var dashboard = headset.SignIn(server, "alice", "alice-pw") + headset.Do("wait 30 text_view_unseen_scheduled_jobs TextView \"1\"\nshow");
            headset.Do("tap New Job\nwait 30 \"Quick check\"\ntap Quick check\nwait 30 \"Start Job\"\ntap Start Job\nwait 30 Check the gauge\ntap Next Step");
            // The server is stopped before the job's last steps, so the finished job can't upload
            // and the dashboard reports its size as pending.
            server.Stop();
            var pending = After(headset.Do("tap Select Item 1\ntap Next Step\nwait 30 KB pending\nshow"), "> show");

            Assert.Contains("text_view_username TextView \"Alice Archer\"", dashboard);
            // The expected date uses the test process's current culture and its short date pattern
            // ("d"), so the host must format dates the same way.
            Assert.Contains($"label_date TextView \"{DateTime.Now.ToString("d", CultureInfo.CurrentCulture)}\"", dashboard);
            Assert.Contains("text_view_unseen_scheduled_jobs TextView \"1\"", dashboard);
            Assert.Contains("screen: LandingActivity", pending);
            Assert.Contains("image_view_sync_pending_icon ImageView", pending);
            Assert.Matches("label_sync_status TextView \"[0-9.]+KB pending\"", pending);
        }

        [Fact]
        public void Settings_keep_the_media_upload_choice_and_log_out_leaves_the_next_user_nothing_of_alices()
        {
            using var data = new TempFolder();
            string settings, loggedOut, restart, jobs;
            // Alice starts a job and leaves it, which gives her data to leave behind. The media
            // switch is then turned on, its dialog dismissed, and settings reopened to show the
            // choice was kept.
            using (var headset = new Headset(data, _server))
            {
                headset.SignIn(_server, "alice", "alice-pw");
                headset.Do("tap New Job\nwait 30 \"Quick check\"\ntap Quick check\nwait 30 \"Start Job\"\ntap Start Job");
                headset.WaitFor("Check the gauge");
                headset.Do("back\ntap Dashboard");
                settings = headset.Do("tap Show Settings\ntap Optimise Media Upload\nshow\ntap button1\nback\ntap Show Settings\nshow");
                // Back from the login screen after logging out leaves no screen, so log out does
                // not leave the dashboard under the login screen.
                loggedOut = headset.Do("tap Log Out\nwait 30 ButtonSignIn\nshow\nback");
            }

            // A new host over the same data folder must show the login screen again. After signing
            // in as the demo user it must show no unseen scheduled jobs and an empty job list, so
            // none of Alice's data is left.
            using (var headset = new Headset(data, _server))
            {
                restart = headset.Do("wait 30 ButtonStartDemo\nshow\ntap Start Demo") + headset.WaitFor("text_view_username TextView \"Demo User\"") + headset.Do("show all");
                jobs = headset.Do("tap Show Jobs") + headset.WaitFor("screen: JobListActivity");
            }

            Assert.Contains("label_username TextView \"Username: alice@acme.example\"", settings);
            Assert.Contains("message=\"Photos and videos are reduced in size before they are uploaded.\"", settings);
            Assert.Contains("switch_optimise_media_upload Switch \"Optimise Media Upload\" checked", After(settings, "> tap Show Settings"));
            Assert.Contains("ButtonSignIn Button \"Sign In\"", After(loggedOut, "screen: LoginActivity"));
            Assert.Contains("screen: none", After(loggedOut, "> back"));
            Assert.Contains("ButtonSignIn Button \"Sign In\"", After(restart, "screen: LoginActivity"));
            Assert.Contains("text_view_unseen_scheduled_jobs TextView \"0\" invisible", After(restart, "text_view_username TextView \"Demo User\""));
            Assert.Contains("label_list_empty TextView \"You have no jobs yet.", jobs);
        }

        [Fact]
        public void Request_help_opens_the_remote_expert_app_when_it_is_installed_and_says_when_it_is_not()
        {
            // The team gets a remote expert app with a separate package for the headset (HMT) and
            // for the phone (Android).
            using var team = TeamData("\"RemoteExpertSolution\": null",
                "\"RemoteExpertSolution\": { \"ProductName\": \"Expert Call\", \"HMT\": \"com.acme.expertcall\", \"Android\": \"com.acme.expertcall.phone\" }");
            using var server = StandInServer.WithData(team.Path);
            using var data = new TempFolder();
            string missing, installed;
            using (var headset = new Headset(data, server))
            {
                missing = headset.Do("wait 30 ButtonStartDemo\ntap Start Demo\nwait 30 \"Request Help\"\ntap Request Help\nshow");
            }

            // The second launch keeps the first one's demo sign-in, so it goes straight to Request
            // Help. The environment entry makes the host treat the headset package as installed.
            using (var headset = new Headset(data, server, ("ANDROID_INSTALLED_PACKAGES", "com.acme.expertcall")))
            {
                installed = headset.Do("wait 30 \"Request Help\"\ntap Request Help\nback");
            }

            Assert.Contains("message=\"Expert Call is not installed on this device.\"", After(missing, "dialog: AlertDialog title=\"Error\""));
            // The headset package, not the phone one, is launched with the MAIN action on this
            // RealWear host. Back returns to the dashboard.
            Assert.Contains("screen: external: android.intent.action.MAIN package:com.acme.expertcall", installed);
            Assert.Contains("screen: LandingActivity", After(installed, "> back"));
        }

        [Fact]
        public void Inactivity_warns_after_half_the_teams_minute_then_signs_out_to_the_login_screen_alone()
        {
            // AutoDeviceSignOut 1 is one minute. Waiting 36 seconds on the settings screen passes
            // the halfway point of 30 seconds, when the warning is due, and the further waits
            // allow the rest of the minute to pass.
            using var team = TeamData("\"AutoDeviceSignOut\": null", "\"AutoDeviceSignOut\": 1");
            using var server = StandInServer.WithData(team.Path);
            using var data = new TempFolder();
            using var headset = new Headset(data, server);

            var screen = headset.Do(StartDemo + "tap Show Settings\nwait 36\nwait 30 You have been inactive\nshow\n" +
                                     "wait 30\nwait 30 ButtonSignIn\nshow\nback");

            Assert.Contains("message=\"You have been inactive for a while and will be signed out soon.\"", After(After(screen, "> wait 36"), "screen: SettingsActivity"));
            Assert.Contains("ButtonSignIn Button \"Sign In\"", After(After(screen, "> wait 30"), "screen: LoginActivity"));
            // Back from the login screen leaves no screen, so the sign-out left the login screen
            // as the only one.
            Assert.Contains("screen: none", After(screen, "> back"));
        }

        [Fact]
        public void An_expired_session_asks_to_sign_in_again_and_signing_in_returns_to_the_screen_it_left()
        {
            // Access tokens last 10 seconds and refresh tokens 0 days. After the 11-second wait a
            // sync can't renew the session, so the app asks to sign in again.
            using var team = TeamData("\"AccessTokenSeconds\": 3600", "\"AccessTokenSeconds\": 10", "\"RefreshTokenDays\": 30", "\"RefreshTokenDays\": 0");
            using var server = StandInServer.WithData(team.Path);
            using var data = new TempFolder();
            using var headset = new Headset(data, server);

            // Signing in again must land back on the schedule screen that was left. The dialog
            // shown there is dismissed before back returns to the dashboard.
            var screen = headset.Do(StartDemo + "tap Show Schedule\nwait 11\ntap Sync\nwait 30 ButtonStartDemo\nshow\n" +
                                     "tap Start Demo\nwait 30 ScheduleActivity\nshow\ntap button1\nback\nshow");

            Assert.Contains("ButtonStartDemo Button \"Start Demo\"", After(After(screen, "> tap Sync"), "screen: ReauthenticationActivity"));
            Assert.Contains("textViewTitle TextView \"Scheduled Jobs\"", After(After(screen, "> tap Start Demo"), "screen: ScheduleActivity"));
            Assert.Contains("text_view_username TextView \"Demo User\"", After(screen, "> back"));
        }

        [Fact]
        public void The_dashboard_command_returns_to_the_dashboard_from_a_deeper_screen()
        {
            using var data = new TempFolder();
            using var headset = new Headset(data, _server);

            var screen = headset.Do(StartDemo + "tap New Job\nwait 30 \"Quick check\"\ntap Quick check\nshow\ntap Dashboard\nshow\nback");

            // The job details screen shows the Dashboard command. Tapping it returns to the
            // dashboard, and back from there leaves no screen, so the deeper screens were not kept
            // underneath.
            Assert.Contains("button_dashboard Button \"Dashboard\"", After(screen, "screen: JobDetailsActivity"));
            Assert.Contains("text_view_username TextView \"Demo User\"", After(screen, "> tap Dashboard"));
            Assert.Contains("screen: none", After(screen, "> back"));
        }

        private static HttpStatusCode Approve(StandInServer server, string code, string username, string password)
        {
            using var http = new HttpClient();
            // The form post goes to the server's device page and blocks on Result. Only the status
            // code is returned: OK when the code is accepted, BadRequest for an expired one.
            return http.PostAsync(server.BaseUrl + "device", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["code"] = code, ["username"] = username, ["password"] = password
            })).Result.StatusCode;
        }

        private static string After(string screen, string mark)
        {
            // Ordinal search finds the first occurrence of the mark. A missing mark fails the test
            // and prints the whole text, and the returned text starts just past the mark.
            var at = screen.IndexOf(mark, StringComparison.Ordinal);
            Assert.True(at >= 0, $"'{mark}' not in:\n{screen}");
            return screen.Substring(at + mark.Length);
        }

        /// <summary>A copy of the server's shipped data with team.json changed (old, new, old, new ...).</summary>
        private static TempFolder TeamData(params string[] changes)
        {
            // The whole shipped data tree under stubs/Server/Data is copied, keeping relative
            // paths, so the server started on the copy sees everything but the changed team.json.
            var copy = new TempFolder();
            var source = Path.Combine(Repo.Root(), "stubs", "Server", "Data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy.Path, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            var team = File.ReadAllText(copy.File("team.json"));
            // The changes are read in pairs, and Replace changes every occurrence. Assert.Contains
            // fails the test when an old text is missing, so a change can't silently do nothing.
            // An odd number of arguments throws on the missing new text.
            for (var i = 0; i < changes.Length; i += 2)
            {
                Assert.Contains(changes[i], team);
                team = team.Replace(changes[i], changes[i + 1]);
            }

            File.WriteAllText(copy.File("team.json"), team);
            return copy;
        }

        /// <summary>
        /// The headset app in the device host (a RealWear device) over an app data folder, driven part by
        /// part, so that a person can act on what it shows (approve its device code) between parts.
        /// </summary>
        private sealed class Headset : IDisposable
        {
            /// <summary>
            /// The dotnet process running the device host with the headset app. Commands go to its
            /// standard input, and what it prints comes back on standard output.
            /// </summary>
            private readonly Process _host;
            /// <summary>
            /// Standard output lines are queued here by the output event handler. Do takes them off
            /// the queue, and adding is closed when the stream ends.
            /// </summary>
            private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

            public Headset(TempFolder data, StandInServer server, params (string Name, string Value)[] environment) : this(data, server, null, environment)
            {
            }

            public Headset(TempFolder data, StandInServer server, string link, params (string Name, string Value)[] environment)
            {
                // The server address is stored as a preference in the data folder before the host
                // starts, as well as being passed in the environment below.
                DeviceHost.SetPreference(data.Path, "ServerUrlOverride", server.BaseUrl);
                var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                var app = Repo.Built(DeviceHost.Headset, DeviceHost.Headset + ".dll");
                // The host is started as "dotnet AndroidHost.dll --app <headset dll> --data
                // <folder>", with --intent-data added only when a link is given.
                foreach (var arg in new[] { Repo.Built(Path.Combine("stubs", "AndroidHost"), "AndroidHost.dll"), "--app", app, "--data", data.Path })
                {
                    start.ArgumentList.Add(arg);
                }

                if (link != null)
                {
                    start.ArgumentList.Add("--intent-data");
                    start.ArgumentList.Add(link);
                }

                start.Environment["WORKFLOPLUS_SERVER"] = server.BaseUrl;
                start.Environment["ANDROID_MANUFACTURER"] = "RealWear";
                // The caller's entries are set after the fixed ones, so they can override them.
                foreach (var (name, value) in environment)
                {
                    start.Environment[name] = value;
                }

                _host = Process.Start(start);
                // Null data marks the end of standard output. Completing the queue then makes a
                // waiting TryTake in Do fail at once instead of waiting out its time.
                _host.OutputDataReceived += (s, e) => { if (e.Data != null) _lines.Add(e.Data); else _lines.CompleteAdding(); };
                // Standard error is read and thrown away so that its redirected pipe is always
                // emptied.
                _host.ErrorDataReceived += (s, e) => { };
                _host.BeginOutputReadLine();
                _host.BeginErrorReadLine();
            }

            /// <summary>Runs the actions to their end; what was printed meanwhile.</summary>
            public string Do(string script)
            {
                // The echo of the closing "wait 0" tells that the actions before it are done.
                _host.StandardInput.Write(script.Trim() + "\nwait 0\n");
                // Lines are gathered until the host echoes "> wait 0", and that echo is included
                // in the result. The 120-second deadline covers the whole script, not each line,
                // and the time left is never passed as negative.
                _host.StandardInput.Flush();
                var screen = new StringBuilder();
                var deadline = DateTime.UtcNow.AddSeconds(120);
                for (string line = null; line != "> wait 0"; screen.AppendLine(line))
                {
                    if (!_lines.TryTake(out line, deadline - DateTime.UtcNow > TimeSpan.Zero ? deadline - DateTime.UtcNow : TimeSpan.Zero))
                    {
                        throw new TimeoutException("The host did not finish:\n" + screen);
                    }
                }

                return screen.ToString();
            }

            /// <summary>Looks until the mark shows (within 30 s), then at the screen; all that was printed meanwhile.</summary>
            public string WaitFor(string mark)
            {
                var screen = new StringBuilder();
                // Each round waits a second on the host and shows the screen, adding everything
                // printed. The 30-second check runs after every round, and one more show is added
                // once the mark appears.
                for (var watch = Stopwatch.StartNew(); !screen.ToString().Contains(mark); Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), $"'{mark}' not in:\n{screen}"))
                {
                    screen.Append(Do("wait 1\nshow"));
                }

                return screen.Append(Do("show")).ToString();
            }

            /// <summary>Sign In: the shown code and its address (the code is group 1).</summary>
            public Match ShowDeviceCode()
            {
                // The code needs the address label, then two lines on, the code label with a code
                // like ABCD-1234, then one more line. Until the full screen has printed, it keeps
                // waiting for the code label and matches again.
                var screen = Do("wait 30 ButtonSignIn\ntap ButtonSignIn");
                Match code;
                while (!(code = Regex.Match(screen, "LabelSignInUrl TextView .*\\n.*\\n.*LabelDeviceCode TextView \"([A-Z0-9]{4}-[A-Z0-9]{4})\"\\n.*")).Success)
                {
                    screen = WaitFor("LabelDeviceCode TextView");
                }

                return code;
            }

            /// <summary>Signs in by device code, approved on the server as the person would; the dashboard shown.</summary>
            public string SignIn(StandInServer server, string username, string password)
            {
                // The approval must be accepted; then the dashboard is waited for.
                Assert.Equal(HttpStatusCode.OK, Approve(server, ShowDeviceCode().Groups[1].Value, username, password));
                return WaitFor("screen: LandingActivity");
            }

            public void Dispose()
            {
                // Quit is sent and standard input closed. An IOException here is ignored, which
                // happens when the host has already exited and its pipe is gone.
                try
                {
                    _host.StandardInput.Write("quit\n");
                    _host.StandardInput.Close();
                }
                catch (IOException)
                {
                }

                // A host that has not exited within 20 seconds is killed along with any child
                // processes.
                if (!_host.WaitForExit(20000))
                {
                    _host.Kill(true);
                }

                _host.Dispose();
            }
        }
    }
}
