// The headset app's in-job screens as a person works them by voice (a voice command is a tap on the
// control that carries it): the app in the device host against the server stand-in, on the server's
// "All steps", "Quick check" and "Parts request" workflows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;

namespace WorkfloPlus.Tests.Realwear
{
    public class HeadsetInJobJobTests
    {
        // "?TEXT": the person waits until the screen shows TEXT. The demo account signs in at once.
        private const string Demo = "?Start Demo\ntap Start Demo\n?screen: LandingActivity\n";
        // Start Job shows once the workflow is downloaded; OK closes the Welcome step's warning.
        private const string StartAllSteps = Demo + "tap New Job\n?All steps\ntap All steps\n?Start Job\ntap Start Job\n?dialog: Warning\ntap OK\n";
        /// <summary>
        /// Each prefix extends the one before it, so changing an earlier step's actions shifts
        /// every later test. This one passes the Welcome step and fills the two text steps with
        /// values the app accepts: a name of at least two characters and the number 25. The last
        /// Next Step lands on the decision step.
        /// </summary>
        private const string ToDecision = StartAllSteps + "tap Next Step\ntype InputTextInput Ann Operator\ntap Next Step\ntype InputTextInput 25\ntap Next Step\n";
        /// <summary>
        /// Answers Yes at the decision, skips a step, confirms Fair on the first option list and
        /// Rust on the second, then skips once more to reach the barcode step.
        /// </summary>
        private const string ToBarcode = ToDecision + "tap Yes\ntap Skip Step\ntap Show Options\ntap Fair\ntap Confirm\ntap Show Options\ntap Rust\ntap Confirm\ntap Skip Step\n";
        /// <summary>
        /// The scan fills the barcode step before Next Step, so the step has a value and moves on
        /// to the photo step.
        /// </summary>
        private const string ToPhoto = ToBarcode + "tap Scan Code\nscan TAG-0042\ntap Next Step\n";
        /// <summary>
        /// Takes one photo so the photo step has a value, then steps and skips forward to the step
        /// that needs approval.
        /// </summary>
        private const string ToApproval = ToPhoto + "tap Capture Photo\ntap Next Step\ntap Next Step\ntap Skip Step\ntap Skip Step\ntap Skip Step\ntap Skip Step\n";

        /// <summary>
        /// On the Quick check workflow, opens help on each step. Every "help:" line lists the
        /// commands the current screen offers. The last Next Step finishes the job, which shows the
        /// Complete toast and returns to the dashboard.
        /// </summary>
        [Fact]
        public void Steps_are_worked_through_by_voice_each_with_its_help_and_the_finished_job_returns_to_the_dashboard()
        {
            // The using declarations dispose in reverse order, so the headset's host process ends
            // before the data folder and the server are removed.
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);

            headset.Do(Demo + "tap New Job\n?Quick check\ntap Quick check\n?Start Job\ntap Start Job\n?Check the gauge\ntap Show Help\ntap Next Step\ntap Show Help\n" +
                       "tap Select Item 1\ntap Show Help\ntap Next Step");
            // Quit has to come first: it waits for the host to exit and returns the whole
            // transcript that the assertions search.
            var screen = headset.Quit();

            // The host echoes each command it takes as "> command", so this checks that the help
            // line came just before the next action.
            Assert.Contains("help: Navigate Back | Next Step\n> tap Next Step", screen);
            Assert.Contains("help: Navigate Back | Previous Step | Next Step | Select Item 1-2", screen);
            // Select Item 1 picks the only choice the step needs. After that, help no longer
            // offers Select Item, and Next Step on the last step ends the job.
            Assert.Contains("> tap Select Item 1\n> tap Show Help\nhelp: Navigate Back | Previous Step | Next Step\n> tap Next Step\ntoast: Complete\nscreen: LandingActivity", screen);
        }

        /// <summary>
        /// Opens the barcode step's description in the pager, moves forward and back through it,
        /// then goes back to the step.
        /// </summary>
        [Fact]
        public void A_long_step_description_is_read_page_by_page()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);

            // Each show prints the pager as it is. The final show comes after back, so it prints
            // the step screen, and that is what LastShow reads.
            headset.Do(ToBarcode + "tap Show Help\ntap Read More\nshow\ntap Next Page\nshow\ntap Show Help\ntap Previous Page\nshow\nback\nshow");
            var screen = headset.Quit();

            Assert.Contains("help: Navigate Back | Previous Step | Next Step | Read More", screen);
            // Group 1 is the page text, group 2 the current page number and group 3 the page
            // count. The lazy line skip pairs each text with the nearest page label after it.
            var pages = Regex.Matches(screen, "labelPageText TextView \"([^\"]*)\"(?:\n.*)*?\n *label_page_number TextView \"Page (\\d+) of (\\d+)\"");
            // Three shows were taken inside the pager: page 1, page 2 after Next Page, and page 1
            // again after Previous Page. The show after back has no page label, so it yields no
            // match.
            Assert.Equal(new[] { "1", "2", "1" }, pages.Select(p => p.Groups[2].Value));
            // More than two pages means Next Page from page 1 lands on a middle page, which offers
            // both Previous Page and Next Page.
            Assert.True(int.Parse(pages[0].Groups[3].Value) > 2);
            Assert.Equal("The asset tag is a small ...", pages[0].Groups[1].Value);
            // A page that is cut off ends with "..." and the next page starts with "...", so the
            // two pages join at the cut.
            Assert.StartsWith("... metal plate", pages[1].Groups[1].Value);
            Assert.Contains("help: Navigate Back | Previous Page | Next Page | Dashboard", screen);
            // The step title in the last show proves that back left the pager for the step it was
            // opened from.
            Assert.Contains("stepTitle TextView \"Scan the asset tag\"", LastShow(screen));
        }

        /// <summary>
        /// Signs in with a device code for an account that may run Parts request. Each invalid
        /// entry brings up a message dialog, closed with OK, before the valid value is typed. Then
        /// it checks which values the server kept.
        /// </summary>
        [Fact]
        public void Text_numbers_and_quantities_are_refused_until_valid_then_kept_on_the_server()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);

            // Alice signs in with the device code (she may run "Parts request").
            headset.Do("?ButtonSignIn\ntap ButtonSignIn\n?LabelDeviceCode");
            // The device code is read from the sign-in screen, and the server's device endpoint is
            // asked to approve that exact code.
            var code = Regex.Match(headset.Screen, "LabelDeviceCode TextView \"([A-Z0-9-]+)\"").Groups[1].Value;
            // A null token means Post sends no Authorization header. The device approval is
            // authenticated by the username and password in the form instead.
            Post(server.BaseUrl + "device", null, new Dictionary<string, string> { ["code"] = code, ["username"] = "alice", ["password"] = "alice-pw" });
            // Next Step with an empty quantity, or with a one-letter name, brings up a refusal
            // dialog. OK closes it so the field can be filled again, and each show captures the
            // dialog for the message assertions.
            headset.Do("?screen: LandingActivity\ntap New Job\n?Parts request\ntap Parts request\n?Start Job\ntap Start Job\n?Skip Step\ntap Skip Step\ntap Next Step\nshow\ntap OK\ntype InputTextInput 3\ntap Next Step\ntap Next Step\n" +
                       "?screen: LandingActivity\ntap New Job\n?All steps\ntap All steps\n?Start Job\ntap Start Job\n?dialog: Warning\ntap OK\ntap Next Step\ntype InputTextInput A\ntap Next Step\nshow\ntap OK\n" +
                       "type InputTextInput Ann Operator\nenter InputTextInput\ntap Next Step\nshow\ntap OK\ntype InputTextInput 25\ntap Next Step\nshow");
            // The Parts request job is finished, so this waits for its server copy to carry Status
            // 3. The All steps job below is never finished, so it is awaited by the arrival of its
            // Pressure step instead.
            var parts = ServerJob(server, "Parts request", j => (int)j["Job"]["Metadata"]["Status"] == 3);
            var allSteps = ServerJob(server, "All steps", j => Step(j, "Pressure") != null);
            var screen = headset.Quit();

            Assert.Contains("message=\"The value must be at least 1.\"", screen);
            Assert.Contains("message=\"Enter at least 2 characters.\"", screen);
            Assert.Contains("message=\"A value is required.\"", screen);
            Assert.Contains("label_step_title TextView \"Is the area safe?\"", screen);
            // Step returns the last upload of a step title, so a step uploaded more than once is
            // judged by its latest values.
            Assert.Equal(new[] { "3" }, Step(parts, "How many?")["Values"].Values<string>());
            Assert.Equal(new[] { "Ann Operator" }, Step(allSteps, "Operator name")["Values"].Values<string>());
            Assert.Equal(new[] { "25" }, Step(allSteps, "Pressure")["Values"].Values<string>());
        }

        /// <summary>
        /// Picks the decision's second answer by number, then picks from two option lists on their
        /// full list screen: one item on the first, several on the second.
        /// </summary>
        [Fact]
        public void Decisions_and_selections_are_chosen_by_number_including_on_the_full_option_list()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);

            // Select Item 2 at the decision picks No, which leads to "Make the area safe". Show
            // Options opens the full list. The show taken before any pick is where Confirm is
            // still disabled.
            headset.Do(ToDecision + "tap Select Item 2\nshow\ntap Next Step\ntap Skip Step\ntap Show Options\nshow\ntap Select Item 2\ntap Confirm\n" +
                       "tap Show Options\ntap Select Item 1\ntap Select Item 2\ntap Select Item 3\nshow\ntap Confirm\nshow");
            var job = ServerJob(server, "All steps", j => Step(j, "Defects") != null);
            var screen = headset.Quit();

            Assert.Contains("label_step_title TextView \"Make the area safe\"", screen);
            Assert.Contains("screen: SelectionListActivity", screen);
            Assert.Contains("button_list_action Button \"Confirm\" disabled", screen);
            // Row [1] carries icon two, so "Select Item N" addresses list position N-1. Crack ends
            // the sequence of picks without a tick, while Leak keeps its tick.
            Assert.Contains("[1] image_index ImageButton image=icon_img_two | button_item Button \"Leak\" | image_item_selected ImageView image=grey_tick\n" +
                            "    [2] image_index ImageButton image=icon_img_three | button_item Button \"Crack\"\n", screen);
            Assert.Contains("LabelTitle TextView \"Pre-checks\"", screen);
            // The answer chosen at a decision is stored on the step's ConnectionType, not in its
            // Values.
            Assert.Equal("No", (string)Step(job, "Is the area safe?")["ConnectionType"]);
            Assert.Equal(new[] { "Fair" }, Step(job, "Condition")["Values"].Values<string>());
            Assert.Equal(new[] { "Rust", "Leak" }, Step(job, "Defects")["Values"].Values<string>());
        }

        /// <summary>
        /// The scan command plays the external barcode reader's result back into the app.
        /// </summary>
        [Fact]
        public void A_scanned_barcode_fills_the_step_and_reaches_the_server()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);

            headset.Do(ToBarcode + "tap Scan Code\nscan TAG-0042\nshow\ntap Next Step\nshow");
            var job = ServerJob(server, "All steps", j => Step(j, "Scan the asset tag") != null);
            var screen = headset.Quit();

            // Scan Code hands control to an external barcode reader screen, which the host prints
            // as an external screen.
            Assert.Contains("screen: external: barcode reader", screen);
            Assert.Contains("inputText EditText \"TAG-0042\"", screen);
            Assert.Contains("LabelTitle TextView \"Photo of the gauge\"", screen);
            Assert.Equal(new[] { "TAG-0042" }, Step(job, "Scan the asset tag")["Values"].Values<string>());
        }

        /// <summary>
        /// Takes two photos, deletes one from the photo list, and views the kept photo and a video
        /// in external viewers. It then checks that only the kept photo reached the server.
        /// </summary>
        [Fact]
        public void Photos_and_videos_are_captured_managed_and_viewed_and_the_kept_ones_uploaded()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);

            // The list's Select Item 2 marks the second photo, and Delete Photo asks for Confirm
            // before removing it. The first back leaves the list. View Item 1 on each step opens
            // the item in an external viewer, and back returns from it.
            headset.Do(ToPhoto + "tap Capture Photo\ntap Capture Photo\nshow\ntap View Photos\nshow\ntap Select Item 2\ntap Delete Photo\ntap Confirm\nshow\n" +
                       "back\nshow\ntap View Item 1\nback\ntap Next Step\ntap Capture Video\ntap View Item 1\nback\ntap Next Step");
            var job = ServerJob(server, "All steps", j => Step(j, "Video of the pump") != null);
            var screen = headset.Quit();

            Assert.Contains("LabelPhotoCount TextView \"2 photos\"", screen);
            Assert.Contains("ButtonViewItem Button \"View Item 1\" disabled", screen);
            Assert.Contains("list_recyclerview RecyclerView 2 items", screen);
            Assert.Contains("dialog: Delete Photo", screen);
            Assert.Contains("list_recyclerview RecyclerView 1 items", screen);
            Assert.Matches("screen: external: android.intent.action.VIEW file:///.*\\.jpg type=image/jpeg", screen);
            Assert.Matches("screen: external: android.intent.action.VIEW file:///.*\\.mp4 type=video/mp4", screen);
            // Only one resource id remains after the deletion. The content file under the server's
            // resources folder shows that the photo's bytes were uploaded, not just its id.
            var photos = Step(job, "Photo of the gauge")["ValueResourceIds"].Values<string>().ToList();
            Assert.Single(photos);
            Assert.True(File.Exists(Path.Combine(server.State.Path, "resources", photos[0], "content")));
            Assert.Single(Step(job, "Video of the pump")["ValueResourceIds"]);
        }

        /// <summary>
        /// Requests approval, cancels, requests again, then overrides it. The reason "ok" is typed
        /// first and the dialog is still on screen in the show that follows. The longer reason
        /// typed next moves the job on to Readings.
        /// </summary>
        [Fact]
        public void An_approval_is_requested_cancelled_and_overridden_with_a_reason()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);

            // Each "?" line waits for the approval panel to change before the next action, because
            // requesting and cancelling go through the server.
            headset.Do(ToApproval + "tap Request Approval\n?Waiting for approval\ntap Cancel Request\n?Approval is required\ntap Request Approval\n?Waiting for approval\ntap Override Approval\n" +
                       "type inputTextReason ok\ntap OK\nshow\ntype inputTextReason Calibrated on site\ntap OK\nshow");
            var job = ServerJob(server, "All steps", j => Step(j, "Supervisor approval") != null);
            var screen = headset.Quit();

            Assert.Contains("labelRequestApproval TextView \"Waiting for approval\"", screen);
            Assert.Contains("labelRequestApproval TextView \"Approval is required to continue\"\n      buttonRequestApproval Button \"Request Approval\"", screen);
            Assert.Contains("inputTextReason EditText \"ok\"", screen);
            Assert.Contains("LabelTitle TextView \"Readings\"", LastShow(screen));
            // The server appends every request to approvals.json in order: the first request was
            // cancelled, the second was not.
            var approvals = JArray.Parse(File.ReadAllText(Path.Combine(server.State.Path, "approvals.json")));
            Assert.Equal(new[] { true, false }, approvals.Select(a => (bool)a["Cancelled"]));
            Assert.Equal(new[] { "bob@acme.example" }, approvals[1]["Recipients"].Values<string>());
            var step = Step(job, "Supervisor approval");
            // After an override, the uploaded step reads NotRequired and carries the typed reason
            // in its metadata.
            Assert.Equal("NotRequired", (string)step["ApprovalStatus"]);
            Assert.Equal("Calibrated on site", (string)step["Metadata"]["approvalOverrideReason"]);
        }

        /// <summary>
        /// The approver signs in at the server and approves the pending request. The headset's
        /// periodic check then lets the job move on without any action on the headset.
        /// </summary>
        [Fact]
        public void An_approval_granted_by_the_approver_on_the_server_moves_the_job_on()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);
            // The path is worked out up front because the file does not exist until the headset's
            // request reaches the server.
            var approvals = Path.Combine(server.State.Path, "approvals.json");

            headset.Do(ToApproval + "tap Request Approval\n?Waiting for approval");
            // Waits for exactly one stored request, so the job and approval ids read next belong
            // to the request the headset is waiting on.
            Wait(() => File.Exists(approvals) && JArray.Parse(File.ReadAllText(approvals)).Count == 1);
            var approval = JArray.Parse(File.ReadAllText(approvals))[0];
            // Signs the approver in with a password grant at connect/token under a separate client
            // id. The returned access token authorises the decision post.
            var bob = (string)JObject.Parse(Post(server.BaseUrl + "connect/token", null, new Dictionary<string, string>
                { ["grant_type"] = "password", ["team"] = "acme", ["username"] = "bob", ["password"] = "bob-pw", ["client_id"] = "approver" }))["access_token"];
            // The decision is posted to the job and approval ids taken from the stored request, so
            // it resolves the request the headset sent.
            Post($"{server.BaseUrl}jobs/v1/{approval["JobId"]}/approvals/{approval["ApprovalId"]}/decision", bob,
                new Dictionary<string, string> { ["Approved"] = "true", ["Comment"] = "Go ahead" });
            // The headset checks a pending request every 10 seconds.
            headset.Do("?Readings");
            var job = ServerJob(server, "All steps", j => Step(j, "Supervisor approval") != null);
            var screen = headset.Quit();

            Assert.Contains("LabelTitle TextView \"Readings\"", LastShow(screen));
            var step = Step(job, "Supervisor approval");
            Assert.Equal("NotRequired", (string)step["ApprovalStatus"]);
            // The uploaded step keeps the id of the request decided on the server, which shows the
            // approval, not an override, released it.
            Assert.Equal((string)approval["ApprovalId"], (string)step["ApprovalId"]);
        }

        /// <summary>
        /// Opens the Welcome step's attached image twice: once with View Image 1 from help, and
        /// once by picking it from the asset list. Back returns from each viewer.
        /// </summary>
        [Fact]
        public void A_steps_attached_image_is_viewed_from_the_asset_bar_and_the_asset_list()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);

            // The second Show Help leads to the asset list. There, Select Item 1 opens the image,
            // the first back closes the viewer and the second back leaves the list.
            headset.Do(StartAllSteps + "tap Show Help\ntap View Image 1\nback\nshow\ntap Show Help\ntap Select Item 1\nback\nback\nshow");
            var screen = headset.Quit();

            Assert.Contains("help: Navigate Back | Next Step | View Image 1", screen);
            // Two VIEW screens for the same png show that both routes opened the file.
            Assert.Equal(2, Regex.Matches(screen, "screen: external: android.intent.action.VIEW file:///.*/welcome.png type=image/png").Count);
            Assert.Contains("[0] image_index ImageButton image=icon_img_one | button_item Button \"welcome.png\"", screen);
            Assert.Contains("help: Navigate Back | Select Item 1-1 | Dashboard", screen);
            Assert.Contains("label_step_title TextView \"Welcome\"", LastShow(screen));
        }

        /// <summary>
        /// Works the Quick check to the end and checks that the server holds the whole completed
        /// job with its steps in order.
        /// </summary>
        [Fact]
        public void A_finished_job_is_uploaded_in_the_background_and_the_server_holds_it_completed()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            using var headset = new Headset(server, data);

            // Answering No leads to the reading step. The reading is typed and entered, and the
            // final Next Step finishes the job.
            headset.Do(Demo + "tap New Job\n?Quick check\ntap Quick check\n?Start Job\ntap Start Job\n?Check the gauge\ntap Next Step\ntap No\ntype InputTextInput 12 bar\nenter InputTextInput\ntap Next Step");
            var job = ServerJob(server, "Quick check", j => (int)j["Job"]["Metadata"]["Status"] == 3);
            var screen = headset.Quit();

            Assert.Contains("toast: Complete\nscreen: LandingActivity", screen);
            // The server copy records which workflow version the job ran.
            Assert.Equal("21000000-0000-4000-8000-000000000003", (string)job["Job"]["Metadata"]["WorkflowVersionId"]);
            // CompletedSteps lists the steps in the order they were finished, including the
            // closing Finished step.
            Assert.Equal(new[] { "Check the gauge", "Is the gauge in the green?", "What does the gauge read?", "Finished" },
                job["Job"]["CompletedSteps"].Select(s => (string)s["SingleStep"]["StepTitle"]));
            Assert.Equal(new[] { "12 bar" }, Step(job, "What does the gauge read?")["Values"].Values<string>());
        }

        /// <summary>
        /// Keeps the transcript from the last "&gt; show" echo onward. If no show was sent,
        /// LastIndexOf gives -1 and Substring throws.
        /// </summary>
        private static string LastShow(string screen) => screen.Substring(screen.LastIndexOf("> show", StringComparison.Ordinal));

        /// <summary>The last upload of a step (by title) in a job the server holds.</summary>
        private static JToken Step(JToken job, string title) =>
            job["Job"]["CompletedSteps"].Select(s => s["SingleStep"]).LastOrDefault(s => (string)s["StepTitle"] == title);

        /// <summary>The job (by title) the server holds once it satisfies done.</summary>
        private static JToken ServerJob(StandInServer server, string title, Func<JToken, bool> done)
        {
            // The server writes every job it holds to jobs.json in its state folder.
            var file = Path.Combine(server.State.Path, "jobs.json");
            JToken job = null;
            // The match is assigned inside the condition, so the job found by the successful poll
            // is the one returned. Jobs with the title that do not yet meet done are skipped, and
            // the wait goes on until a later upload makes done true.
            Wait(() => File.Exists(file) && (job = JArray.Parse(File.ReadAllText(file)).FirstOrDefault(j => (string)j["Job"]["Metadata"]["JobTitle"] == title && done(j))) != null);
            // Wait fails the test when it times out, so a null is never returned here.
            return job;
        }

        /// <summary>
        /// Sends a form post and blocks on the result. The body is returned so callers can parse
        /// it, for example for an access token.
        /// </summary>
        private static string Post(string url, string token, Dictionary<string, string> form)
        {
            using var http = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form) };
            if (token != null)
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }

            var response = http.SendAsync(request).Result;
            var body = response.Content.ReadAsStringAsync().Result;
            // The response body is the failure message, so a refused post shows the server's
            // reply.
            Assert.True(response.IsSuccessStatusCode, body);
            return body;
        }

        /// <summary>
        /// Polls every 200 ms and fails the test with "timed out" once 120 seconds have passed.
        /// </summary>
        private static void Wait(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!Try(condition))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(120), "timed out");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The server may be writing the file while it is read. A read error or unparsable JSON
        /// then counts as "not yet" rather than failing the test.
        /// </summary>
        private static bool Try(Func<bool> condition)
        {
            try { return condition(); }
            catch (IOException) { return false; }
            catch (Newtonsoft.Json.JsonException) { return false; }
        }

        /// <summary>The headset app in the host, the person's actions given while the test watches its screen.</summary>
        private sealed class Headset : IDisposable
        {
            private readonly Process _host;
            /// <summary>
            /// Every stdout line of the host, in order. OutputDataReceived runs on another thread,
            /// so every use takes the lock.
            /// </summary>
            private readonly List<string> _lines = new List<string>();
            /// <summary>
            /// _seen is the number of lines already used by a "?" match, so the next wait looks
            /// only at newer output. _sent counts the commands written to the host.
            /// </summary>
            private int _seen, _sent;

            public Headset(StandInServer server, TempFolder data)
            {
                DeviceHost.SetPreference(data.Path, "ServerUrlOverride", server.BaseUrl);
                // Runs the host under the dotnet named by DOTNET_HOST_PATH when it is set,
                // otherwise under dotnet from the path.
                var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
                {
                    RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
                };
                // Arguments: the host dll, then --app with the headset app's dll, then --data with
                // the app data folder.
                foreach (var arg in new[] { Repo.Built(Path.Combine("stubs", "AndroidHost"), "AndroidHost.dll"), "--app", Repo.Built(DeviceHost.Headset, DeviceHost.Headset + ".dll"), "--data", data.Path })
                {
                    start.ArgumentList.Add(arg);
                }

                _host = Process.Start(start);
                _host.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
                // Reading stderr and dropping it keeps that pipe from filling and stalling the
                // host.
                _host.ErrorDataReceived += (s, e) => { };
                _host.BeginOutputReadLine();
                _host.BeginErrorReadLine();
            }

            public string Screen { get { lock (_lines) return string.Join("\n", _lines); } }

            /// <summary>The person's actions, one a line; at "?TEXT" they look (show) until the screen shows TEXT.</summary>
            public void Do(string actions)
            {
                // Trim drops the trailing newline that the prefixes end with, so no empty command
                // is sent.
                foreach (var line in actions.Trim().Split('\n'))
                {
                    if (!line.StartsWith("?", StringComparison.Ordinal))
                    {
                        Send(line);
                        continue;
                    }

                    Wait(() =>
                    {
                        lock (_lines)
                        {
                            // The text after "?" is searched for only in lines after _seen. Say
                            // "?Start Demo" matches when there are 5 lines: _seen becomes 5, and
                            // the next "?screen: LandingActivity" ignores anything in those five
                            // lines.
                            if (_lines.Skip(_seen).Any(l => l.Contains(line.Substring(1))))
                            {
                                _seen = _lines.Count;
                                return true;
                            }

                            // Looks again once the host has taken every action given so far.
                            if (_lines.Count(l => l.StartsWith("> ", StringComparison.Ordinal)) < _sent) return false;
                        }

                        // The show itself is counted in _sent. The next poll therefore waits for
                        // its echo before asking again, so shows do not pile up. For example, with
                        // 12 sent and 11 echoed, the poll returns false without sending.
                        Send("show");
                        return false;
                    });
                }
            }

            private void Send(string line)
            {
                _host.StandardInput.WriteLine(line);
                _sent++;
            }

            /// <summary>After the last action: what the host printed.</summary>
            public string Quit()
            {
                // Quit makes the host exit. The timed wait fails the test with the transcript if
                // the host hangs.
                Send("quit");
                Assert.True(_host.WaitForExit(180000), "The host did not finish:\n" + Screen);
                // The wait without a timeout also waits for the redirected output to reach its
                // end, so Screen includes the host's last lines.
                _host.WaitForExit();
                // A "crash:" line anywhere fails the test even if every later assertion would
                // pass.
                Assert.DoesNotContain("crash:", Screen);
                return Screen;
            }

            public void Dispose()
            {
                // The host is still running only when a test failed before Quit, so Dispose kills
                // it along with its child processes.
                if (!_host.HasExited)
                {
                    _host.Kill(true);
                }

                _host.Dispose();
            }
        }
    }
}
