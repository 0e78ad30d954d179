// The phone app's background sync as a person meets it, in the device host against the server
// stand-in: finished work uploaded (and retried after the server was away), new scheduled jobs
// notified, and the user data refreshed every 15 minutes by the JobScheduler's periodic job.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;

namespace WorkfloPlus.Tests.Phone
{
    public class SyncJobTests
    {
        /// <summary>
        /// Signs in by tapping the button and waits for "Monthly valve check", so it finishes only
        /// after the schedule has loaded on the dashboard.
        /// </summary>
        private const string SignIn = "tap Button_SignIn\ntype Input_TeamName acme\ntap Button_SignIn\nwait 10 Input_Username\n" +
                                      "type Input_Username alice\ntype Input_Password alice-pw\ntap Button_SignIn\nwait 30 \"Monthly valve check\"\n";

        [Fact]
        public void A_job_finished_while_the_server_is_stopped_is_uploaded_with_its_photo_and_task_state_once_it_is_back()
        {
            // The scheduled job's first task runs "Quick check", here a photo step then a last step.
            using var data = new TempFolder();
            // The server gets a copy of the shipped data whose quick-check workflow is replaced by
            // three steps: Start, a Photo input and a Confirm step, each linked to the next by a
            // Connection.
            StandInServer.CopyShippedData(data);
            File.WriteAllText(Path.Combine(data.Path, "workflows", "quick-check-2", "quick-check.kpc"),
                "<Procedure><Start id=\"22000000-0000-4000-8000-000000000001\"><Connection to=\"22000000-0000-4000-8000-000000000002\" /></Start>" +
                "<Input id=\"22000000-0000-4000-8000-000000000002\" type=\"Photo\" title=\"Photo of the gauge\"><Connection to=\"22000000-0000-4000-8000-000000000005\" /></Input>" +
                "<Confirm id=\"22000000-0000-4000-8000-000000000005\" title=\"Finished\" /></Procedure>");
            using var server = StandInServer.WithData(data.Path);
            using var app = new TempFolder();

            // Each part is a script plus an action run after it. Part one starts the job, takes
            // the photo and stops the server. Part two finishes the job offline, waits for "KB
            // pending" (matched as "B pending") and restarts the server. Part three waits 900 and
            // then polls the server until Uploaded holds.
            var screen = DeviceHost.RunInParts(DeviceHost.Phone, app.Path, server.BaseUrl, null, shown => !shown.Contains("label_sync_text"),
                (SignIn + "item rvSchedule 4\nwait 10 buttonStartJob\ntap buttonStartJob\nwait 10 layout_tap_to_add_photo\n" +
                 "tap layout_tap_to_add_photo\ntap button_capture_photo_video", server.Stop),
                ("tap buttonInJobNext\ntap buttonInJobNext\ntap buttonJobCompleteDashboard\nwait 30 \"B pending\"\nshow", server.Start),
                ("wait 900", () => PhoneRun.Until(() => Uploaded(server), "the job, its photo and its task state on the server")),
                ("show", null));

            // Text before "> wait 900" is from the offline part. The last screen after it must no
            // longer show the pending sync label.
            var parts = screen.Split("> wait 900");
            Assert.Contains("screen: JobCompleteActivity", parts[0]);
            Assert.Matches("label_sync_text TextView \"[0-9.]+KB pending\"", parts[0]);
            Assert.DoesNotContain("label_sync_text", PhoneRun.Screens(parts[1]).Last());
            Assert.True(Uploaded(server));
        }

        /// <summary>The server holds the finished job, its photo whole, and the scheduled task it completed.</summary>
        private static bool Uploaded(StandInServer server)
        {
            // Single requires exactly one job with this title in jobs.json.
            var job = JArray.Parse(File.ReadAllText(server.State.File("jobs.json"))).Select(j => j["Job"])
                .Single(j => (string)j["Metadata"]["JobTitle"] == "Weekly pump inspection");
            // The photo step's first ValueResourceIds entry names the folder whose resource.json
            // must show Complete as true.
            var photo = (string)job["CompletedSteps"].Single(s => (string)s["SingleStep"]["StepTitle"] == "Photo of the gauge")["SingleStep"]["ValueResourceIds"][0];
            var task = JArray.Parse(File.ReadAllText(server.State.File("scheduledjobs.json")))[0]["Tasks"][0];
            // Besides the job's Status being 3, the first task of the first scheduled job must be
            // Complete, and its ClientJobId must match the uploaded job's.
            return (int)job["Metadata"]["Status"] == 3
                && (bool)JObject.Parse(File.ReadAllText(Path.Combine(server.State.Path, "resources", photo, "resource.json")))["Complete"]
                && (string)task["State"] == "Complete" && (string)task["ClientJobId"] == (string)job["Metadata"]["ClientJobId"];
        }

        [Fact]
        public void A_job_scheduled_on_the_server_is_notified_when_the_dashboard_is_pulled_to_refresh()
        {
            // This test uses its own server, because Schedule stops it, rewrites its state and
            // starts it again.
            using var server = new StandInServer();
            using var app = new TempFolder();

            // The new job is added while the app sits on the dashboard after sign-in. Tapping
            // srlSchedule then pulls to refresh.
            var screen = DeviceHost.RunInParts(DeviceHost.Phone, app.Path, server.BaseUrl, null,
                (SignIn, () => Schedule(server, "Boiler service")),
                ("tap srlSchedule\nwait 30 \"Boiler service\"\nshow", null));

            // Before the refresh only the shipped job has been notified. After it, the new job is
            // notified and listed.
            var parts = screen.Split("> tap srlSchedule");
            Assert.Contains("notification: New Scheduled Work: New job: Weekly pump inspection", parts[0]);
            Assert.Contains("notification: New Scheduled Work: New job: Boiler service", parts[1]);
            Assert.Contains("label_name TextView \"Boiler service\"", parts[1]);
        }

        [Fact]
        public void The_dashboard_shows_a_job_scheduled_on_the_server_after_the_15_minute_background_refresh()
        {
            using var server = new StandInServer();
            using var app = new TempFolder();

            // Unlike the other tests, this one waits 900 without pulling to refresh. 900 seconds
            // is 15 × 60, one period of the background refresh.
            var screen = DeviceHost.RunInParts(DeviceHost.Phone, app.Path, server.BaseUrl, null, shown => shown.Contains("Boiler service"),
                (SignIn + "show", () => Schedule(server, "Boiler service")),
                ("wait 900", null),
                ("show", null));

            var parts = screen.Split("> wait 900");
            // The screen printed right after sign-in comes before Schedule runs, so the new job
            // must not appear in it yet.
            Assert.DoesNotContain("Boiler service", parts[0]);
            Assert.Contains("label_name TextView \"Boiler service\"", parts[1]);
        }

        /// <summary>
        /// The office schedules a job for alice: the server is restarted with it in its state's
        /// scheduled jobs (which win over its data's).
        /// </summary>
        private static void Schedule(StandInServer server, string name)
        {
            // The server is stopped before its state file is rewritten and started again
            // afterwards, so the restarted server reads the added job.
            server.Stop();
            var file = server.State.File("scheduledjobs.json");
            // Starts from the state's own list if it has one, otherwise from the shipped list, so
            // jobs added earlier are kept.
            var jobs = JArray.Parse(File.ReadAllText(File.Exists(file) ? file : Path.Combine(Repo.Root(), "stubs", "Server", "Data", "scheduledjobs.json")));
            // The job is assigned to the same id that SignInJobTests names Alice, and its one task
            // starts in Pause.
            jobs.Add(JObject.FromObject(new
            {
                JobId = "30000000-0000-4000-8000-000000000099", Name = name, Created = "2024-06-01T08:00:00Z", Updated = "2024-06-01T08:00:00Z",
                State = "Scheduled", DueByDate = "2030-02-01T17:00:00Z", AssignedUserIds = new[] { "10000000-0000-4000-8000-000000000001" },
                Tasks = new[] { new { TaskId = "31000000-0000-4000-8000-000000000099", ArtifactId = "20000000-0000-4000-8000-000000000002", State = "Pause" } }
            }));
            File.WriteAllText(file, jobs.ToString());
            server.Start();
        }
    }
}
