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
        private const string SignIn = "tap Button_SignIn\ntype Input_TeamName acme\ntap Button_SignIn\nwait 2\n" +
                                      "type Input_Username alice\ntype Input_Password alice-pw\ntap Button_SignIn\nwait 5\n";

        [Fact]
        public void A_job_finished_while_the_server_is_stopped_is_uploaded_with_its_photo_and_task_state_once_it_is_back()
        {
            // The scheduled job's first task runs "Quick check", here a photo step then a last step.
            using var data = new TempFolder();
            foreach (var file in Directory.GetFiles(Path.Combine(Repo.Root(), "stubs", "Server", "Data"), "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(data.Path, Path.GetRelativePath(Path.Combine(Repo.Root(), "stubs", "Server", "Data"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            File.WriteAllText(Path.Combine(data.Path, "workflows", "quick-check-2", "quick-check.kpc"),
                "<Procedure><Start id=\"22000000-0000-4000-8000-000000000001\"><Connection to=\"22000000-0000-4000-8000-000000000002\" /></Start>" +
                "<Input id=\"22000000-0000-4000-8000-000000000002\" type=\"Photo\" title=\"Photo of the gauge\"><Connection to=\"22000000-0000-4000-8000-000000000005\" /></Input>" +
                "<Confirm id=\"22000000-0000-4000-8000-000000000005\" title=\"Finished\" /></Procedure>");
            using var server = StandInServer.WithData(data.Path);
            using var app = new TempFolder();

            var screen = DeviceHost.RunInParts(DeviceHost.Phone, app.Path, server.BaseUrl, null,
                (SignIn + "item rvSchedule 4\ntap buttonStartJob\ntap button1\ntap layout_tap_to_add_photo\ntap button_capture_photo_video", server.Stop),
                ("tap buttonInJobNext\ntap buttonInJobNext\ntap buttonJobCompleteDashboard\nwait 5\nshow", server.Start),
                ("wait 900\nshow", null));

            var parts = screen.Split("> wait 900");
            Assert.Contains("screen: JobCompleteActivity", parts[0]);
            Assert.Matches("label_sync_text TextView \"[0-9.]+KB pending\"", parts[0]);
            Assert.DoesNotContain("label_sync_text", parts[1]);

            var job = JArray.Parse(File.ReadAllText(server.State.File("jobs.json"))).Select(j => j["Job"])
                .Single(j => (string)j["Metadata"]["JobTitle"] == "Weekly pump inspection");
            Assert.Equal(3, (int)job["Metadata"]["Status"]);
            var photo = (string)job["CompletedSteps"].Single(s => (string)s["SingleStep"]["StepTitle"] == "Photo of the gauge")["SingleStep"]["ValueResourceIds"][0];
            Assert.True((bool)JObject.Parse(File.ReadAllText(Path.Combine(server.State.Path, "resources", photo, "resource.json")))["Complete"]);
            var task = JArray.Parse(File.ReadAllText(server.State.File("scheduledjobs.json")))[0]["Tasks"][0];
            Assert.Equal("Complete", (string)task["State"]);
            Assert.Equal((string)job["Metadata"]["ClientJobId"], (string)task["ClientJobId"]);
        }

        [Fact]
        public void A_job_scheduled_on_the_server_is_notified_when_the_dashboard_is_pulled_to_refresh()
        {
            using var server = new StandInServer();
            using var app = new TempFolder();

            var screen = DeviceHost.RunInParts(DeviceHost.Phone, app.Path, server.BaseUrl, null,
                (SignIn, () => Schedule(server, "Boiler service")),
                ("tap srlSchedule\nwait 3\nshow", null));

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

            var screen = DeviceHost.RunInParts(DeviceHost.Phone, app.Path, server.BaseUrl, null,
                (SignIn + "show", () => Schedule(server, "Boiler service")),
                ("wait 900\nshow", null));

            var parts = screen.Split("> wait 900");
            Assert.DoesNotContain("Boiler service", parts[0]);
            Assert.Contains("label_name TextView \"Boiler service\"", parts[1]);
        }

        /// <summary>
        /// The office schedules a job for alice: the server is restarted with it in its state's
        /// scheduled jobs (which win over its data's).
        /// </summary>
        private static void Schedule(StandInServer server, string name)
        {
            server.Stop();
            var file = server.State.File("scheduledjobs.json");
            var jobs = JArray.Parse(File.ReadAllText(File.Exists(file) ? file : Path.Combine(Repo.Root(), "stubs", "Server", "Data", "scheduledjobs.json")));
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
