// The phone app's job details screen, run as a person runs it: the
// app in the device host against the server stand-in, by the host's typed actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;

namespace WorkfloPlus.Tests.Phone
{
    /// <summary>
    /// Each test signs in on a fresh data folder against its own StandInServer and drives the phone
    /// with a newline-separated script of host actions. PhoneRun.Screens splits the output into one
    /// dump per "show", so screens[i] is the i-th show of that run.
    /// </summary>
    public class JobDetailsJobTests
    {
        /// <summary>
        /// Passed with AllStepsLatest to PostJob to seed a completed job. The restart and history
        /// tests then expect that job's details to name the "All steps" workflow.
        /// </summary>
        private const string AllSteps = "20000000-0000-4000-8000-000000000001";
        private const string AllStepsLatest = "21000000-0000-4000-8000-000000000001";
        /// <summary>
        /// The id the transfer test expects in both OwnerId and Metadata.UserId once the job is
        /// handed over.
        /// </summary>
        private const string Bob = "10000000-0000-4000-8000-000000000002";
        /// <summary>
        /// The WorkflowId the server must record for a job started from the "Parts request"
        /// workflow.
        /// </summary>
        private const string PartsRequest = "20000000-0000-4000-8000-000000000003";

        [Fact]
        public void Details_show_a_suggested_a_scheduled_and_an_in_progress_job()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            // Seeds an active job for the user before the app starts, so the job is already in the
            // schedule list at sign-in.
            PhoneRun.PostJob(server, "alice", "Pump 3 check", PhoneRun.Active);

            // Rows 1, 3 and 6 open, in turn, the suggested workflow, the scheduled job and the
            // seeded job. Each wait is for the button that proves the details screen has loaded,
            // and "menu home" returns to the list before the next row is opened.
            var screens = PhoneRun.Screens(DeviceHost.Run(DeviceHost.Phone, data.Path, PhoneRun.SignIn("alice", "Pump 3 check") +
                "item rvSchedule 1\nwait 10 buttonStartJob\nshow\nmenu home\nitem rvSchedule 3\nwait 10 buttonStartJob\nshow\nmenu home\nitem rvSchedule 6\nwait 10 buttonResumeJob\nshow", server.BaseUrl));

            Assert.All(new[] { "labelTitle TextView \"Quick check\"", "labelAuthorValue TextView \"Bob Baker\"",
                "labelDescriptionValue TextView \"Instruction, decision, text, finish\"", "buttonStartJob Button \"Start Job\"" }, s => Assert.Contains(s, screens[0]));
            Assert.All(new[] { "labelTitle TextView \"Weekly pump inspection\"", "labelStatus TextView \"Scheduled 01/01/2030 17:00\"",
                "labelScheduledJobDescriptionValue TextView \"Pump house 2, north site\"", "buttonStartJob Button \"Start Job\"" }, s => Assert.Contains(s, screens[1]));
            // The status is matched only up to "Active " with no closing quote, because Contains
            // then accepts whatever time follows the word.
            Assert.All(new[] { "labelTitle TextView \"Pump 3 check\"", "labelStatus TextView \"Active ", "labelTemplateValue TextView \"Quick check\"",
                "buttonResumeJob Button \"Resume Job\"", "menu: menuItemAbandonJob \"Abandon Job\", menuItemTransferJob \"Transfer Job\"" }, s => Assert.Contains(s, screens[2]));
        }

        [Fact]
        public void A_workflow_downloads_when_asked_and_a_download_can_be_cancelled()
        {
            using var manual = new TempFolder();
            // The shipped server data is copied into a temporary folder, so the edit to team.json
            // below never touches the repository files.
            var shipped = Path.Combine(Repo.Root(), "stubs", "Server", "Data");
            foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(manual.Path, Path.GetRelativePath(shipped, file));
                // File.Copy does not create folders, so each file's subfolder is made first to
                // keep the shipped layout.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            var team = Path.Combine(manual.Path, "team.json");
            // Replace only changes the file if team.json holds that exact text, spacing included;
            // otherwise the file is written back unchanged.
            File.WriteAllText(team, File.ReadAllText(team).Replace("\"WorkflowUpdateMode\": \"Optional\"", "\"WorkflowUpdateMode\": \"None\""));

            using var server = StandInServer.WithData(manual.Path);
            using var data = new TempFolder();
            // The variable is process-wide, so it is cleared in the finally block to keep later
            // tests from running with it.
            Environment.SetEnvironmentVariable("ANDROID_DOWNLOAD_BPS", "200");
            string output;
            try
            {
                // The script shows the item before downloading, during the download, after
                // cancelling it, and after a second download has finished.
                output = DeviceHost.Run(DeviceHost.Phone, data.Path, PhoneRun.SignIn("bob", "You have no jobs yet") + "tap button_no_jobs\nwait 30 \"Quick check\"\nitem listNewJobs 2\nwait 10 buttonStartDownload\nshow\n" +
                    "tap buttonStartDownload\nwait 10 buttonCancelDownload\nshow\ntap buttonCancelDownload\nwait 10 buttonStartDownload\nshow\ntap buttonStartDownload\nwait 30 buttonStartJob\nshow", server.BaseUrl);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ANDROID_DOWNLOAD_BPS", null);
            }

            var screens = PhoneRun.Screens(output);
            Assert.Contains("buttonStartDownload Button \"Download Job\"", screens[0]);
            // The regex accepts "Downloading" with or without a percentage such as " 42%".
            Assert.Matches("labelStatus TextView \"Downloading( [0-9]+%)?\"", screens[1]);
            Assert.Contains("buttonCancelDownload Button \"Cancel Download\"", screens[1]);
            Assert.Contains("buttonStartDownload Button \"Download Job\"", screens[2]);
            Assert.Contains("buttonStartJob Button \"Start Job\"", screens[3]);
            // Once the download completes, no text containing "Download" is left anywhere on the
            // details screen.
            Assert.DoesNotContain("Download", screens[3]);
        }

        [Fact]
        public void A_new_job_asks_for_its_name_until_one_is_given_and_a_scheduled_job_starts_under_its_title()
        {
            using var server = new StandInServer();
            using var bob = new TempFolder();
            using var alice = new TempFolder();

            // RunInParts pairs each script with a check; this one polls the server through
            // PhoneRun.Until until the named job has a CurrentStep. The script taps Start,
            // dismisses the name dialog with button2, taps Start again, and only then types a name
            // and confirms.
            var screens = PhoneRun.Screens(DeviceHost.RunInParts(DeviceHost.Phone, bob.Path, server.BaseUrl, null, (PhoneRun.SignIn("bob", "You have no jobs yet") +
                "tap button_no_jobs\nwait 30 \"Parts request\"\nitem listNewJobs 1\nwait 10 buttonStartJob\ntap buttonStartJob\nshow\ntap button2\ntap buttonStartJob\nshow\n" +
                "type editTextJobName Pump 7 parts\ntap button1\nwait 10 \"Which part?\"\nshow",
                () => PhoneRun.Until(() => PhoneRun.Holds(server, "Pump 7 parts", j => j["Job"]["Metadata"]["CurrentStep"].HasValues), "the named job on the server"))));
            // A second user on a separate data folder shares the same server and starts row 4, a
            // scheduled job that opens without the name dialog.
            var scheduled = PhoneRun.Screens(DeviceHost.RunInParts(DeviceHost.Phone, alice.Path, server.BaseUrl, null, (PhoneRun.SignIn("alice", "Monthly valve check") +
                "item rvSchedule 4\nwait 10 buttonStartJob\ntap buttonStartJob\nwait 10 \"Check the gauge\"\nshow",
                () => PhoneRun.Until(() => PhoneRun.Holds(server, "Weekly pump inspection", j => j["Job"]["Metadata"]["CurrentStep"].HasValues), "the scheduled job on the server"))));

            // Both dialog screens, the first and the one after dismissing, show an empty name
            // field whose hint is the workflow title.
            Assert.All(screens.Take(2), s => Assert.Contains("dialog: AlertDialog title=\"New Job Name\"", s));
            Assert.All(screens.Take(2), s => Assert.Contains("editTextJobName EditText \"\" hint=\"Parts request\"", s));
            Assert.Contains("screen: InJobActivity title=\"Pump 7 parts\"", screens[2]);
            Assert.Equal(PartsRequest, (string)PhoneRun.ServerJob(server, "Pump 7 parts")["Job"]["Metadata"]["WorkflowId"]);
            Assert.Contains("screen: InJobActivity title=\"Weekly pump inspection\"", scheduled[0]);
        }

        [Fact]
        public void A_scheduled_job_started_after_the_location_prompt_starts_under_its_title()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();

            // The host is told to deny fine location, so the start goes through the permission
            // prompt. The job must still open under its scheduled title.
            var scheduled = PhoneRun.Screens(DeviceHost.RunInParts(DeviceHost.Phone, data.Path, server.BaseUrl,
                new Dictionary<string, string> { ["ANDROID_DENIED_PERMISSIONS"] = "android.permission.ACCESS_FINE_LOCATION" }, (PhoneRun.SignIn("alice", "Monthly valve check") +
                "item rvSchedule 4\nwait 10 buttonStartJob\ntap buttonStartJob\nwait 10 \"Check the gauge\"\nshow",
                () => PhoneRun.Until(() => PhoneRun.Holds(server, "Weekly pump inspection", j => j["Job"]["Metadata"]["CurrentStep"].HasValues), "the scheduled job on the server"))));

            Assert.Contains("screen: InJobActivity title=\"Weekly pump inspection\"", scheduled[0]);
        }

        [Fact]
        public void A_paused_job_resumes_at_the_step_it_was_left_on()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();

            // The same title is used both as the script's wait target and as the server check, so
            // the pause is only accepted once the server records that step.
            const string Green = "Is the gauge in the green?";
            // Confirming the name dialog without typing gives the job its hinted name, which is
            // why the server lookups use that name. The first part advances one step and goes back
            // to pause the job. The second part has no check; it waits for "Paused", then opens
            // and resumes the job.
            var screens = PhoneRun.Screens(DeviceHost.RunInParts(DeviceHost.Phone, data.Path, server.BaseUrl, null,
                (PhoneRun.SignIn("bob", "You have no jobs yet") + "tap button_no_jobs\nwait 30 \"Quick check\"\nitem listNewJobs 2\nwait 10 buttonStartJob\n" +
                 $"tap buttonStartJob\ntap button1\nwait 10 \"Check the gauge\"\ntap buttonInJobNext\nwait 10 \"{Green}\"\nback",
                 () => PhoneRun.Until(() => PhoneRun.Holds(server, "Quick check", j => (string)j["Job"]["Metadata"]["CurrentStep"]["SingleStep"]["StepTitle"] == Green), "the paused job on the server")),
                ("wait 30 Paused\nitem rvSchedule 1\nwait 10 buttonResumeJob\nshow\ntap buttonResumeJob\nwait 10 InJobActivity\nshow", null)));

            // The status is matched only up to "Paused ", so any time that follows it is accepted.
            Assert.Contains("labelStatus TextView \"Paused ", screens[0]);
            Assert.Contains("buttonResumeJob Button \"Resume Job\"", screens[0]);
            Assert.Contains("screen: InJobActivity title=\"Quick check\"", screens[1]);
            Assert.Contains($"LabelStepTitle TextView \"{Green}\"", screens[1]);
            var job = PhoneRun.ServerJob(server, "Quick check")["Job"]["Metadata"];
            // Resuming sets the server's status back to Active while keeping the step the job was
            // paused on.
            Assert.Equal(PhoneRun.Active, (int)job["Status"]);
            Assert.Equal(Green, (string)job["CurrentStep"]["SingleStep"]["StepTitle"]);
        }

        [Fact]
        public void Abandoning_takes_a_reason_and_the_server_gets_it()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            PhoneRun.PostJob(server, "alice", "Pump 4 check", PhoneRun.Active);

            // The script taps OK with an empty reason and again after typing a short one, then
            // finishes with "Seized". The check waits for the server's status to become 2.
            var output = DeviceHost.RunInParts(DeviceHost.Phone, data.Path, server.BaseUrl, null,
                (PhoneRun.SignIn("alice", "Pump 4 check") + "item rvSchedule 6\nwait 10 buttonResumeJob\nmenu menuItemAbandonJob\n" +
                 "tap button1\ntype editText Sei\ntap button1\ntype editText Seized\ntap button1\nwait 10 LandingActivity",
                 () => PhoneRun.Until(() => PhoneRun.Holds(server, "Pump 4 check", j => (int)j["Job"]["Metadata"]["Status"] == 2), "the abandoned job on the server")),
                ("show", null));

            Assert.Contains("dialog: Abandon Job", output);
            // Split yields one more piece than there are matches: two refused taps give three
            // pieces, and 3 - 1 = 2.
            Assert.Equal(2, output.Split("error: 'button1' is disabled").Length - 1);
            var screen = PhoneRun.Screens(output)[0];
            Assert.Contains("screen: LandingActivity", screen);
            // After abandoning, the landing list no longer shows the job.
            Assert.DoesNotContain("Pump 4 check", screen);
            var job = PhoneRun.ServerJob(server, "Pump 4 check")["Job"]["Metadata"];
            Assert.Equal(2, (int)job["Status"]);
            Assert.Equal("Seized", (string)job["AbandonReason"]);
        }

        [Fact]
        public void Restarting_a_finished_job_opens_its_workflow_for_a_new_job()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            PhoneRun.PostJob(server, "alice", "Pump 3 check", PhoneRun.Completed, AllSteps, AllStepsLatest);

            // Tab 1 of tabLayoutLanding lists finished jobs. Row 0 opens the seeded completed job,
            // and its menu offers Restart.
            var screens = PhoneRun.Screens(DeviceHost.Run(DeviceHost.Phone, data.Path, PhoneRun.SignIn("alice", "Monthly valve check") +
                "item tabLayoutLanding 1\nwait 30 \"Pump 3 check\"\nitem RecyclerView 0\nwait 10 menuItemRestartJob\nshow\nmenu menuItemRestartJob\nwait 10 buttonStartJob\nshow", server.BaseUrl));

            Assert.Contains("menu: menuItemRestartJob \"Restart Job\"", screens[0]);
            Assert.Contains("screen: JobDetailsActivity", screens[1]);
            Assert.Contains("labelTitle TextView \"All steps\"", screens[1]);
            // The status is empty because restarting opens the workflow's details for a job that
            // does not exist yet.
            Assert.Contains("labelStatus TextView \"\"", screens[1]);
            Assert.Contains("buttonStartJob Button \"Start Job\"", screens[1]);
        }

        [Fact]
        public void Transferring_a_job_hands_it_to_the_chosen_user_on_the_server()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            PhoneRun.PostJob(server, "alice", "Pump 4 check", PhoneRun.Active);

            // The script waits for the last user's name so the list is fully loaded. Row 1 is the
            // first user under the first letter header, and the check waits until the server's
            // OwnerId equals Bob.
            var screens = PhoneRun.Screens(DeviceHost.RunInParts(DeviceHost.Phone, data.Path, server.BaseUrl, null,
                (PhoneRun.SignIn("alice", "Pump 4 check") + "item rvSchedule 6\nwait 10 buttonResumeJob\nmenu menuItemTransferJob\nwait 30 erin\nshow\n" +
                 "item users_recyclerview 1\nshow\ntap button1\nwait 10 LandingActivity",
                 () => PhoneRun.Until(() => PhoneRun.Holds(server, "Pump 4 check", j => (string)j["OwnerId"] == Bob), "the job handed to bob on the server")),
                ("show", null)));

            // The exact list shows letter headers interleaved with usernames and leaves out the
            // signed-in user. Each label line's text is the piece between its first pair of
            // quotes.
            Assert.Equal(new[] { "b", "bob", "d", "demo", "e", "erin" }, screens[0].Split('\n').Where(l => l.Contains("label_")).Select(l => l.Split('"')[1]));
            Assert.Contains("message=\"Are you sure you want to assign this job to bob?\"", screens[1]);
            Assert.Contains("screen: LandingActivity", screens[2]);
            Assert.DoesNotContain("Pump 4 check", screens[2]);
            var job = PhoneRun.ServerJob(server, "Pump 4 check");
            Assert.Equal(Bob, (string)job["OwnerId"]);
            // The transfer moves both the job's owner and the user recorded in its metadata.
            Assert.Equal(Bob, (string)job["Job"]["Metadata"]["UserId"]);
        }

        [Fact]
        public void History_lists_the_finished_jobs_the_server_holds_and_opens_one()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            PhoneRun.PostJob(server, "alice", "Pump 3 check", PhoneRun.Completed, AllSteps, AllStepsLatest);
            // An active job is seeded as well, so the history list can be shown to hold only the
            // finished job.
            PhoneRun.PostJob(server, "alice", "Pump 4 check", PhoneRun.Active);

            var screens = PhoneRun.Screens(DeviceHost.Run(DeviceHost.Phone, data.Path, PhoneRun.SignIn("alice", "Pump 4 check") +
                "item tabLayoutLanding 1\nwait 30 \"Pump 3 check\"\nshow\nitem RecyclerView 0\nwait 10 buttonStartDownloadReport\nshow", server.BaseUrl));

            Assert.Equal(new[] { "Pump 3 check" }, PhoneRun.Names(screens[0], "RecyclerView", "LabelJobName"));
            // A finished row shows the check image, the name and a status starting with "Completed
            // ".
            Assert.Contains("image=check | LabelJobName TextView \"Pump 3 check\" | LabelJobStatus TextView \"Completed ", screens[0]);
            Assert.Contains("labelTitle TextView \"Pump 3 check\"", screens[1]);
            Assert.Contains("labelTemplateValue TextView \"All steps\"", screens[1]);
            Assert.Contains("buttonStartDownloadReport Button \"View Report\"", screens[1]);
        }
    }
}
