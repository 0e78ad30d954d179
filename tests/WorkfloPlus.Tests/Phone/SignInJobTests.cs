// The phone app's start, sign-in and sign-out jobs, run as a person runs them: the app in the
// device host, typed actions, against the server stand-in on a free loopback port.
using System.Collections.Generic;
using System.IO;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;

namespace WorkfloPlus.Tests.Phone
{
    /// <summary>
    /// xUnit builds one StandInServer for the whole class and passes it to every test. Tests that
    /// change the server's data, restart it, or read its state files create their own server
    /// instead.
    /// </summary>
    public class SignInJobTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// Matched against the server's refresh-tokens.json to show which server a sign-in reached.
        /// </summary>
        private const string Alice = "10000000-0000-4000-8000-000000000001";
        /// <summary>
        /// Enters team acme and submits it with enter, waits for the username field, then signs in
        /// as alice. The script ends only once "Alice Archer" is on screen, which keeps later steps
        /// from running before the dashboard exists.
        /// </summary>
        private const string SignInAsAlice = "tap Button_SignIn\ntype Input_TeamName acme\nenter Input_TeamName\nwait 10 Input_Username\n" +
            "type Input_Username alice\ntype Input_Password alice-pw\nenter Input_Password\nwait 30 \"Alice Archer\"";
        private readonly StandInServer _server;

        public SignInJobTests(StandInServer server)
        {
            _server = server;
        }

        [Fact]
        public void Launch_goes_to_the_dashboard_when_signed_in_and_to_the_settings_prompt_when_storage_is_denied()
        {
            using var data = new TempFolder();
            // Only signs in. The session stays in the data folder, so the next run on the same
            // folder starts already signed in.
            Run(data, SignInAsAlice);

            var signedIn = Run(data, "show");
            // Denying storage makes the app show the permission dialog at launch. Tapping button1
            // must open the system app settings, and the dashboard must never appear.
            var denied = DeviceHost.Run(DeviceHost.Phone, data.Path, "show\ntap button1", _server.BaseUrl,
                environment: new Dictionary<string, string> { ["ANDROID_DENIED_PERMISSIONS"] = "android.permission.READ_EXTERNAL_STORAGE" });

            Assert.Contains("screen: LandingActivity", signedIn);
            Assert.Contains("labelUserName TextView \"Alice Archer\"", signedIn);
            Assert.Contains("dialog: AlertDialog title=\"Storage Permission Denied\"", denied);
            Assert.Contains("screen: external: android.settings.APPLICATION_DETAILS_SETTINGS", denied);
            Assert.DoesNotContain("LandingActivity", denied);
        }

        [Fact]
        public void A_workfloplus_link_opens_its_job_details_and_an_invalid_link_alerts_then_goes_to_the_dashboard()
        {
            using var data = new TempFolder();
            Run(data, SignInAsAlice);

            // The link's title query is percent-encoded, so "Quick%20check" must show as "Quick
            // check". Waiting for the version label lets the job details load before the screen is
            // printed.
            var link = DeviceHost.Run(DeviceHost.Phone, data.Path, "wait 10 labelVersionValue\nshow", _server.BaseUrl, "workfloplus://workflow/20000000-0000-4000-8000-000000000002?title=Quick%20check");
            // "not-a-job" is not a usable job id. After the alert, button1 must lead on to the
            // dashboard.
            var invalid = DeviceHost.Run(DeviceHost.Phone, data.Path, "show\ntap button1", _server.BaseUrl, "workfloplus://workflow/not-a-job");

            Assert.Contains("screen: JobDetailsActivity", link);
            Assert.Contains("labelTitle TextView \"Quick check\"", link);
            Assert.Contains("labelVersionValue TextView \"1.1\"", link);
            Assert.Contains("message=\"The link you opened is not valid.\"", invalid);
            // Searching only the text after the tap proves the dashboard came after the alert was
            // dismissed.
            Assert.Contains("screen: LandingActivity", After(invalid, "> tap button1"));
        }

        [Fact]
        public void Sign_in_refuses_an_unknown_team_a_wrong_password_and_a_user_without_permission_then_lets_alice_in()
        {
            using var data = new TempFolder();

            // One run covers three refusals and then a success. Each refusal waits for a word from
            // its message, prints the screen and dismisses the alert with button1, so the same
            // form is reused for the next attempt.
            var screen = Run(data, @"tap Button_SignIn
type Input_TeamName nope
enter Input_TeamName
wait 10 incorrect
show
tap button1
type Input_TeamName acme
enter Input_TeamName
wait 10 Input_Username
type Input_Username alice
type Input_Password wrong
enter Input_Password
wait 10 incorrect
show
tap button1
type Input_Username carol
type Input_Password carol-pw
enter Input_Password
wait 10 permission
show
tap button1
type Input_Username alice
type Input_Password alice-pw
enter Input_Password
wait 30 ""Alice Archer""
show");

            Assert.Contains("message=\"The team name is incorrect.\"", screen);
            Assert.Contains("message=\"The username or password is incorrect.\"", screen);
            Assert.Contains("message=\"You do not have permission to carry out jobs. Please contact your administrator.\"", screen);
            // Limiting the check to output after the landing screen shows that the name appears on
            // the dashboard, not somewhere earlier.
            Assert.Contains("labelUserName TextView \"Alice Archer\"", After(screen, "screen: LandingActivity"));
        }

        [Theory]
        [InlineData("Button_SignInGoogle")]
        [InlineData("Button_SignInMicrosoft")]
        [InlineData("Button_SignInAuth0")]
        public void Sign_in_with_an_external_account_opens_the_dashboard_as_that_account(string button)
        {
            using var data = new TempFolder();

            // No username or password is typed: after the team lookup the run waits for the
            // provider button. All three buttons are expected to sign in as the same account.
            var screen = Run(data, $"tap Button_SignIn\ntype Input_TeamName acme\nenter Input_TeamName\nwait 10 {button}\ntap {button}\nwait 30 \"Erin External\"\nshow");

            Assert.Contains("labelUserName TextView \"Erin External\"", After(screen, "screen: LandingActivity"));
        }

        [Fact]
        public void Server_url_dialog_resets_the_override_and_saves_a_new_one_that_sign_in_then_uses()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            // Five logo taps open the server URL dialog.
            var logo = "tap Image_Logo\ntap Image_Logo\ntap Image_Logo\ntap Image_Logo\ntap Image_Logo\n";

            var screen = DeviceHost.Run(DeviceHost.Phone, data.Path, logo + "show\ntap button1\n" + logo + "show\ntype Input_ServerUrl not a url\nshow\n"
                + $"type Input_ServerUrl {server.BaseUrl}\ntap button2\n" + SignInAsAlice, "http://127.0.0.1:9/");

            Assert.Contains("Input_ServerUrl EditText \"http://127.0.0.1:9/\"", screen);
            Assert.Contains("toast: Server URL reset", screen);
            // After the reset the field is empty and its hint shows the default address.
            Assert.Contains("Input_ServerUrl EditText \"\" hint=\"http://127.0.0.1:5080/\"", screen);
            Assert.Contains("button2 Button \"Save\" disabled", After(screen, "Input_ServerUrl EditText \"not a url\""));
            Assert.Contains("toast: Server URL saved", screen);
            Assert.Contains("screen: LandingActivity", screen);
            // Alice's id in this server's refresh tokens proves that sign-in went to the newly
            // saved address.
            Assert.Contains(Alice, File.ReadAllText(server.State.File("refresh-tokens.json")));
        }

        [Fact]
        public void Sign_out_returns_to_the_login_screen_and_the_next_start_stays_there()
        {
            using var data = new TempFolder();

            // Signs out from the settings tab, then presses back on the login screen. "screen:
            // none" afterwards means back closed the app rather than returning to the dashboard.
            var screen = Run(data, SignInAsAlice + "\nitem tabLayoutLanding 2\ntap fragment_settings_button_logout\nwait 10 Button_SignIn\nshow\nback");
            // A fresh start on the same folder shows that sign-out cleared the saved session.
            var restart = Run(data, "show");

            Assert.Contains("Button_SignIn Button \"Sign In\"", After(screen, "> tap fragment_settings_button_logout"));
            Assert.Contains("screen: none", After(screen, "> back"));
            Assert.Contains("screen: LoginActivity", restart);
            Assert.DoesNotContain("LandingActivity", restart);
        }

        [Fact]
        public void Inactivity_warns_after_half_the_teams_one_minute_then_signs_out_to_the_login_screen()
        {
            // Sets AutoDeviceSignOut to 1 in place of null. The 36 wait passes the half minute,
            // and 36 + 30 = 66 passes the whole minute. The 180 timeout leaves room for those 66
            // plus sign-in.
            using var team = TeamData("\"AutoDeviceSignOut\": null", "\"AutoDeviceSignOut\": 1");
            using var server = StandInServer.WithData(team.Path);
            using var data = new TempFolder();

            var screen = DeviceHost.Run(DeviceHost.Phone, data.Path, SignInAsAlice + "\nwait 36\nshow\nwait 30\nshow", server.BaseUrl, timeoutSeconds: 180);

            Assert.Contains("message=\"You have been inactive for a while and will be signed out soon.\"", After(screen, "> wait 36"));
            Assert.Contains("screen: LoginActivity", After(screen, "> wait 30"));
            Assert.Contains("Button_SignIn Button \"Sign In\"", After(screen, "> wait 30"));
        }

        [Fact]
        public void An_expired_session_asks_to_sign_in_again_and_signing_in_returns_to_the_dashboard()
        {
            // Access tokens last 10 seconds and refresh tokens 0 days, so the session cannot be
            // renewed. After waiting 11, pull-to-refresh (tap srlSchedule) needs the server and
            // must send the user back to sign in.
            using var team = TeamData("\"AccessTokenSeconds\": 3600", "\"AccessTokenSeconds\": 10", "\"RefreshTokenDays\": 30", "\"RefreshTokenDays\": 0");
            using var server = StandInServer.WithData(team.Path);
            using var data = new TempFolder();

            var screen = DeviceHost.Run(DeviceHost.Phone, data.Path, SignInAsAlice + "\nwait 11\ntap srlSchedule\nwait 30 Button_SignIn\nshow\n" + SignInAsAlice + "\nshow", server.BaseUrl);

            Assert.Contains("Button_SignIn Button \"Sign In\"", After(screen, "> tap srlSchedule"));
            // The nested After finds the landing screen that follows the refresh tap, which means
            // the second sign-in.
            Assert.Contains("labelUserName TextView \"Alice Archer\"", After(After(screen, "> tap srlSchedule"), "screen: LandingActivity"));
        }

        /// <summary>
        /// Runs a script against the shared class server.
        /// </summary>
        private string Run(TempFolder data, string script) => DeviceHost.Run(DeviceHost.Phone, data.Path, script, _server.BaseUrl);

        /// <summary>
        /// Returns the text after the first occurrence of mark. A missing mark fails the test and
        /// prints the whole output, so later assertions only look at what came after that point.
        /// </summary>
        private static string After(string screen, string mark)
        {
            var at = screen.IndexOf(mark);
            Assert.True(at >= 0, $"'{mark}' not in:\n{screen}");
            return screen.Substring(at + mark.Length);
        }

        /// <summary>A copy of the server's shipped data with team.json changed (old, new, old, new ...).</summary>
        private static TempFolder TeamData(params string[] changes)
        {
            var copy = new TempFolder();
            var source = Path.Combine(Repo.Root(), "stubs", "Server", "Data");
            // Copies every file under the shipped data folder, keeping each file's relative path
            // in the new folder. The caller owns the folder and disposes it.
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy.Path, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            var team = File.ReadAllText(copy.File("team.json"));
            // The changes come in old/new pairs: i steps by 2, and changes[i + 1] is the
            // replacement.
            for (var i = 0; i < changes.Length; i += 2)
            {
                // Each old text must be present. If the shipped team.json changes, the test then
                // fails instead of quietly running with unchanged data. Replace swaps every
                // occurrence of the old text.
                Assert.Contains(changes[i], team);
                team = team.Replace(changes[i], changes[i + 1]);
            }

            File.WriteAllText(copy.File("team.json"), team);
            return copy;
        }
    }
}
