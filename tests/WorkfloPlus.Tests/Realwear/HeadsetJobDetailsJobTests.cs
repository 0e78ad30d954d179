// The headset app's job details screen run as a person runs it (HeadsetListJobTests.Person): tabs
// and the full text, downloads, the report, and a job's start, resume, abandon and restart.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;
using Person = WorkfloPlus.Tests.Realwear.HeadsetListJobTests.Person;

namespace WorkfloPlus.Tests.Realwear
{
    public class HeadsetJobDetailsJobTests
    {
        /// <summary>
        /// Tab 1 of the details is Description. Tapping the scheduled description opens it in the
        /// pager, which splits it into two pages.
        /// </summary>
        [Fact]
        public void The_details_tabs_show_the_descriptions_and_the_full_text_reads_page_by_page()
        {
            using var server = new StandInServer();
            using var headset = new Person(server);

            var shows = headset.Do(@"tap Show Schedule
                tap Monthly valve check
                see Details
                item JobDetailsActivity_TabLayout 1
                show
                tap Scheduled Job Description
                see Page 1 of 2
                show
                tap Next Page
                show");

            // The first show is taken after switching to tab 1, so that tab is marked selected.
            Assert.Contains("[1] \"Description\" (selected)", shows[0]);
            Assert.Contains("label_scheduled_description TextView \"Valve room, south site (new: not yet seen by the assignee)\"", shows[0]);
            Assert.Contains("label_workflow_description TextView \"Instruction, decision, text, finish\"", shows[0]);
            Assert.Contains("labelHeading TextView \"Monthly valve check\"", shows[1]);
            // The page breaks after "(new:", and "..." marks the text carried on to the next page.
            Assert.Contains("labelPageText TextView \"Valve room, south site (new: ...\"", shows[1]);
            Assert.Contains("labelPageText TextView \"... not yet seen by the assignee)\"", shows[2]);
            Assert.Contains("label_page_number TextView \"Page 2 of 2\"", shows[2]);
        }

        /// <summary>
        /// Replaces the scheduled description with a single unbroken word longer than a page. The
        /// pager has to cut inside the word, which gives three pages.
        /// </summary>
        [Fact]
        public void A_full_text_with_a_word_longer_than_a_page_is_cut_inside_the_word()
        {
            using var serverData = new TempFolder();
            using var server = StandInServer.WithDataChanged(serverData, "scheduledjobs.json", "Valve room, south site (new: not yet seen by the assignee)",
                "https://manuals.example.com/valves/south-site/isolation-valve-v310.pdf");
            using var headset = new Person(server);

            var shows = headset.Do(@"tap Show Schedule
                tap Monthly valve check
                see Details
                item JobDetailsActivity_TabLayout 1
                tap Scheduled Job Description
                see Page 1 of 3
                show");

            // The first page ends partway through the word, with "..." marking the cut.
            Assert.Contains("labelPageText TextView \"https://manuals.example.com/va...\"", shows[0]);
        }

        /// <summary>
        /// With automatic downloads off and downloads slowed, a download can be started and then
        /// cancelled, and the second download lets the job start.
        /// </summary>
        [Fact]
        public void A_workflow_downloads_on_request_and_a_download_in_progress_cancels()
        {
            // A team whose workflows are downloaded by hand, on a network slow enough to cancel a download.
            using var serverData = new TempFolder();
            // Switching the team's update mode from Optional to None leaves the workflow
            // undownloaded, so the details show Download Job instead of Start Job.
            using var server = StandInServer.WithDataChanged(serverData, "team.json", "\"WorkflowUpdateMode\": \"Optional\"", "\"WorkflowUpdateMode\": \"None\"");
            // ANDROID_DOWNLOAD_BPS limits the host's download speed to 500 per second. The
            // download then stays in progress long enough for Cancel Download to be seen and
            // tapped.
            using var headset = new Person(server, new Dictionary<string, string> { ["ANDROID_DOWNLOAD_BPS"] = "500" });

            var shows = headset.Do(@"tap New Job
                tap All steps
                see Download Job
                show
                tap Download Job
                see Cancel Download
                show
                tap Cancel Download
                see Download Job
                show
                tap Download Job
                see Start Job");

            // No Start Job appears before the workflow is downloaded.
            Assert.DoesNotContain("\"Start Job\"", shows[0]);
            Assert.Contains("label_job_status TextView \"Downloading...\"", shows[1]);
            Assert.Contains("JobDetailsActivity_Button_CancelDownload Button \"Cancel Download\"", shows[1]);
            Assert.Contains("JobDetailsActivity_Button_StartDownload Button \"Download Job\"", shows[2]);
            // After the cancel, the status no longer reads Downloading and the job still cannot
            // start.
            Assert.DoesNotContain("Downloading", shows[2]);
            Assert.DoesNotContain("\"Start Job\"", shows[2]);
            // The completed download leaves the workflow package in the app's external files
            // folder, under two id folders.
            Assert.True(File.Exists(Path.Combine(headset.DataFolder, "external/Android/data/workfloplus.realwear/files",
                "20000000-0000-4000-8000-000000000001/21000000-0000-4000-8000-000000000001/all-steps.kpc")));
        }

        /// <summary>
        /// Finishes a Quick check, opens it from Job History and views the report fetched from the
        /// server.
        /// </summary>
        [Fact]
        public void A_finished_job_shows_its_report_from_the_server()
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
                tap Quick check
                see View Report
                show
                tap View Report
                see Report.pdf
                show");

            Assert.Contains("label_job_status TextView \"Completed ", shows[0]);
            // The report opens through an external VIEW screen. The regex captures the local path
            // the file was saved to.
            var report = Regex.Match(shows[1], "screen: external: android.intent.action.VIEW file://(\\S+/Report.pdf) type=application/pdf");
            Assert.True(report.Success, shows[1]);
            // Read as text: a PDF begins with %PDF and keeps literal strings in parentheses, so
            // the status and answer lines can be found in it directly.
            var pdf = File.ReadAllText(report.Groups[1].Value);
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("(Status: Completed)", pdf);
            Assert.Contains("(   Answer: Yes)", pdf);
        }

        /// <summary>
        /// Leaves a job on its second step and checks that Resume returns there. It then abandons
        /// the job with a reason and restarts it from Job History.
        /// </summary>
        [Fact]
        public void A_job_starts_resumes_at_its_open_step_is_abandoned_with_a_reason_and_restarts()
        {
            using var server = new StandInServer();
            using var headset = new Person(server);

            // Back on step two returns to step one, and back again leaves the job, which keeps it
            // open. Resume Job reopens it, and the show after waiting for the step title is
            // shows[0].
            var shows = headset.Do(@"tap New Job
                tap Quick check
                tap Start Job
                see Check the gauge
                tap Next Step
                see Is the gauge in the green?
                back
                see Check the gauge
                back
                tap Dashboard
                tap Show Jobs
                tap Quick check
                tap Resume Job
                see label_step_title
                show
                back
                see Check the gauge
                back
                see JobListActivity
                tap Quick check
                tap Abandon Job
                type EditText_AbandonReason gauge broken
                tap Confirm
                see JobListActivity
                tap Dashboard
                tap Job History
                tap Quick check
                see Restart Job
                show
                tap Restart Job
                tap Start Job
                see Check the gauge
                show");

            Assert.Contains("label_step_title TextView \"Is the gauge in the green?\"", shows[0]);
            Assert.Contains("label_job_status TextView \"Abandoned ", shows[1]);
            Assert.Contains("screen: InJobActivity", shows[2]);
            // Waits until the server holds two jobs, one of them with Status 2. The abandoned job
            // and the restarted job are then both uploaded.
            var jobs = headset.ServerJobs(all => all.Count == 2 && all.Any(j => (int)j["Job"]["Metadata"]["Status"] == 2));
            var abandoned = jobs.Single(j => (int)j["Job"]["Metadata"]["Status"] == 2);
            // The reason typed in the abandon dialog is stored in the abandoned job's metadata.
            Assert.Equal("gauge broken", (string)abandoned["Job"]["Metadata"]["AbandonReason"]);
        }
    }
}
