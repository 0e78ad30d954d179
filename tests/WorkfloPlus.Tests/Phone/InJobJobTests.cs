// The phone app's in-job jobs as a person does them: the app in the device host against the
// server stand-in, signed in as alice, through the steps of the server's "All steps" and "Quick check"
// workflows; each test checks what the screen showed and what the server then holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;

namespace WorkfloPlus.Tests.Phone
{
    /// <summary>
    /// Scripts are newline-separated commands run by DeviceHost. The names after tap, type, item
    /// and check are view ids or visible text, and each show prints the current screen for Shows to
    /// split out.
    /// </summary>
    public class InJobJobTests
    {
        /// <summary>
        /// Signs in on the team page, then on the user page. The wait lines hold the script until
        /// the username field, and then the "All steps" text, appears.
        /// </summary>
        private const string SignIn = "tap Button_SignIn\ntype Input_TeamName acme\ntap Button_SignIn\nwait 10 Input_Username\ntype Input_Username alice\ntype Input_Password alice-pw\ntap Button_SignIn\nwait 30 \"All steps\"\n";
        /// <summary>
        /// Opens the schedule entry at index 2, names the job Pump A and confirms. It then waits
        /// for the first step's "Wear gloves" warning, which the later scripts dismiss with
        /// button1.
        /// </summary>
        private const string StartAllSteps = SignIn + "item rvSchedule 2\nwait 10 buttonStartJob\ntap buttonStartJob\ntype editTextJobName Pump A\ntap button1\nwait 10 Wear gloves\n";
        /// <summary>
        /// Opens the schedule entry at index 1, names the job Gauge A and waits for its first step,
        /// "Check the gauge".
        /// </summary>
        private const string StartQuickCheck = SignIn + "item rvSchedule 1\nwait 10 buttonStartJob\ntap buttonStartJob\ntype editTextJobName Gauge A\ntap button1\nwait 10 \"Check the gauge\"\n";
        // "All steps" from its first step (its warning dismissed first), a good answer each, up to the step named.
        private const string ToPressure = "tap button1\ntap buttonInJobNext\ntype inputStepText Alice Archer\ntap buttonInJobNext\n";
        /// <summary>
        /// A Pressure of 20 is accepted, as the Pressure value asserts show. The same field with 99
        /// leads to the "Pressure out of range" step instead.
        /// </summary>
        private const string ToDecision = ToPressure + "type inputStepNumber 20\ntap buttonInJobNext\n";
        /// <summary>
        /// From the date step: picks 2024-05-01 and confirms. It then selects index 1 on Condition
        /// (stored as Fair) and index 0 on Defects, landing on the checklist.
        /// </summary>
        private const string DateToChecklist = "tap buttonStepDate\ntype datePicker 2024-05-01\ntap button1\ntap buttonInJobNext\nitem selectionList 1\ntap buttonInJobNext\nitem selectionList 0\ntap buttonInJobNext\n";
        /// <summary>
        /// Decision index 0 is the Yes answer, which continues to the date step. Index 1 gives No
        /// and the "Make the area safe" step.
        /// </summary>
        private const string ToChecklist = ToDecision + "item decisionList 0\n" + DateToChecklist;
        /// <summary>
        /// Works the checklist items at index 0 and 1 through their own steps, then completes the
        /// checklist.
        /// </summary>
        private const string ChecklistToBarcode = "item list_checklist_items 0\ntap buttonInJobNext\nitem list_checklist_items 1\ntap buttonInJobNext\ntap button_checklist_complete\n";
        /// <summary>
        /// Scans TAG-001 with the camera scan button and moves on to the photo step.
        /// </summary>
        private const string ToPhoto = ToChecklist + ChecklistToBarcode + "tap buttonStepScanBarcode\nscan TAG-001\ntap buttonInJobNext\n";
        /// <summary>
        /// Adds one captured photo, then moves through four steps to land on the signature step
        /// "Sign off".
        /// </summary>
        private const string PhotoToSignature = "tap layout_tap_to_add_photo\ntap button_capture_photo_video\ntap buttonInJobNext\ntap buttonInJobNext\ntap buttonInJobNext\ntap buttonInJobNext\n";
        /// <summary>
        /// Signs and moves on to "Mark the fault". It then passes that step and "Supervisor
        /// approval" to reach the Readings loop form.
        /// </summary>
        private const string SignatureToLoopForm = "tap fragment_procedure_step_signature_content_signature_view\ntap buttonInJobNext\n"
            + "tap buttonInJobNext\ntap buttonInJobNext\n";
        // "Quick check" from its first step: the gauge is in the green, then the last step.
        private const string FinishQuickCheck = "tap buttonInJobNext\nitem decisionList 0\ntap buttonInJobNext\nwait 10 is complete.\n";

        [Fact]
        public void Steps_show_their_warning_go_next_and_back_follow_the_decision_taken_and_repeat_the_loop_form_with_its_quantity()
        {
            using var server = new StandInServer();
            // The shows in order: the start warning, the warning reopened from its icon, the next
            // step, back again, then the No branch. After that come 'abc' refused as a quantity,
            // the loop's second pass before and after an added and deleted third pass, and the
            // step after the loop.
            var screen = Run(server, StartAllSteps + "show\ntap button1\ntap ImageStepWarningIcon\nshow\n"
                + "tap button1\ntap buttonInJobNext\nshow\ntap buttonInJobPrevious\nshow\n" + ToDecision + "item decisionList 1\nshow\ntap buttonInJobNext\n"
                + DateToChecklist + ChecklistToBarcode + "tap buttonStepScanBarcode\nscan TAG-001\ntap buttonInJobNext\n" + PhotoToSignature + SignatureToLoopForm
                + "type inputStepText Inlet\ntype input_value abc\ntap buttonInJobNext\nshow\ntap button1\ntype input_value 7\ntap button_add\ntap buttonInJobNextLoop\nshow\n"
                + "type inputStepText Outlet\ntap button_add\ntap button_add\ntap buttonInJobNextLoop\ntap buttonInJobDeleteLoop\ntap button1\nshow\ntap buttonInJobNext\nshow",
                held: () => ServerSteps(server).Count(s => (string)s["StepTitle"] == "Readings") == 2);

            var shows = Shows(screen);
            Assert.Contains("title=\"Warning\"\n    message=\"Wear gloves.\"", shows[0]);
            Assert.Contains("message=\"Wear gloves.\"", shows[1]);
            Assert.Contains("\"Step 2\"", shows[2]);
            Assert.Contains("LabelStepTitle TextView \"Operator name\"", shows[2]);
            Assert.Contains("LabelStepTitle TextView \"Welcome\"", shows[3]);
            Assert.Contains("LabelStepTitle TextView \"Make the area safe\"", shows[4]);
            Assert.Contains("message=\"'abc' is not a number.\"", shows[5]);
            Assert.Contains("label_step_title TextView \"Readings - 2/2\"", shows[6]);
            Assert.Contains("inputStepText EditText \"\"", shows[6]);
            Assert.Contains("label_step_title TextView \"Readings - 2/2\"", shows[7]);
            Assert.Contains("inputStepText EditText \"Outlet\"", shows[7]);
            Assert.Contains("LabelStepTitle TextView \"Close the valves\"", shows[8]);
            Assert.Equal("No", (string)Step(server, "Is the area safe?")["ConnectionType"]);
            Assert.Contains(ServerSteps(server), s => (string)s["StepTitle"] == "Make the area safe");
            var readings = ServerSteps(server).Where(s => (string)s["StepTitle"] == "Readings").ToList();
            // Each Readings step holds the text input first and the quantity second.
            Assert.Equal(new[] { "Inlet", "Outlet" }, readings.Select(r => (string)r["Steps"][0]["Values"][0]));
            // Inlet's 7 with one add gives 8. Outlet's blank quantity with two adds gives 2.
            Assert.Equal(new[] { "8", "2" }, readings.Select(r => (string)r["Steps"][1]["Values"][0]));
        }

        [Fact]
        public void Checklist_items_each_lead_to_their_work_and_back_until_the_checklist_is_complete()
        {
            using var server = new StandInServer();
            // The shows in order: the untouched checklist, the first item's work, back with one
            // item done, the repeat prompt on reopening that done item, the complete checklist,
            // and the barcode step after completing.
            var screen = Run(server, StartAllSteps + ToChecklist + "show\nitem list_checklist_items 0\nshow\ntap buttonInJobNext\nshow\n"
                + "item list_checklist_items 0\nshow\ntap button3\nitem list_checklist_items 1\ntap buttonInJobNext\nshow\ntap button_checklist_complete\nshow",
                held: () => ServerSteps(server).Where(s => (string)s["StepTitle"] == "Pre-checks").SelectMany(Values).Count() == 2);

            var shows = Shows(screen);
            Assert.Contains("\"0 of 2 completed\"", shows[0]);
            // The bottom button reads "Skip Step" while items remain and "Complete" once both are
            // done.
            Assert.Contains("label_checklist_complete_button_text TextView \"Skip Step\"", shows[0]);
            Assert.Contains("LabelStepTitle TextView \"Do the check\"", shows[1]);
            Assert.Contains("\"1 of 2 completed\"", shows[2]);
            Assert.Contains("title=\"Repeat Checklist\"", shows[3]);
            Assert.Contains("\"Checklist complete\"", shows[4]);
            Assert.Contains("label_checklist_complete_button_text TextView \"Complete\"", shows[4]);
            Assert.Contains("LabelStepTitle TextView \"Scan the asset tag\"", shows[5]);
            Assert.Equal(new[] { "Valves", "Gauges" }, ServerSteps(server).Where(s => (string)s["StepTitle"] == "Pre-checks").SelectMany(s => Values(s)));
        }

        [Fact]
        public void Input_steps_refuse_a_bad_value_with_the_reason_and_take_a_good_one()
        {
            using var server = new StandInServer();
            // Each show catches one refusal, each dismissed with button1: "A" is too short, then
            // an empty Pressure, 99 going to the out-of-range step, and no decision chosen. Next
            // come a 2019 date, no Condition chosen and three Defects, and finally the Pre-checks
            // step once Defects is valid.
            var screen = Run(server, StartAllSteps + "tap button1\ntap buttonInJobNext\ntype inputStepText A\ntap buttonInJobNext\nshow\n"
                + "tap button1\ntype inputStepText Alice Archer\ntap buttonInJobNext\ntap buttonInJobNext\nshow\ntap button1\ntype inputStepNumber 99\ntap buttonInJobNext\nshow\n"
                + "tap buttonInJobPrevious\ntype inputStepNumber 20\ntap buttonInJobNext\ntap buttonInJobNext\nshow\ntap button1\nitem decisionList 0\n"
                + "tap buttonStepDate\ntype datePicker 2019-05-01\ntap button1\ntap buttonInJobNext\nshow\ntap button1\ntap buttonStepDate\ntype datePicker 2024-05-01\ntap button1\ntap buttonInJobNext\n"
                + "tap buttonInJobNext\nshow\ntap button1\nitem selectionList 1\ntap buttonInJobNext\n"
                + "item selectionList 0\nitem selectionList 1\nitem selectionList 2\ntap buttonInJobNext\nshow\ntap button1\nitem selectionList 2\ntap buttonInJobNext\nshow",
                held: () => ServerSteps(server).Any(s => (string)s["StepTitle"] == "Defects"));

            var shows = Shows(screen);
            Assert.Contains("message=\"Enter at least 2 characters.\"", shows[0]);
            Assert.Contains("message=\"A value is required.\"", shows[1]);
            Assert.Contains("LabelStepTitle TextView \"Pressure out of range\"", shows[2]);
            Assert.Contains("message=\"A value is required.\"", shows[3]);
            Assert.Contains("\"Is the area safe?\"", shows[3]);
            Assert.Contains("message=\"The date must not be before 01/01/2020.\"", shows[4]);
            Assert.Contains("message=\"A value is required.\"", shows[5]);
            Assert.Contains("message=\"Select at most 2 options.\"", shows[6]);
            Assert.Contains("LabelStepTitle TextView \"Pre-checks\"", shows[7]);
            Assert.Equal(new[] { "Alice Archer" }, Values(Step(server, "Operator name")));
            Assert.Equal(new[] { "20" }, Values(Step(server, "Pressure")));
            Assert.Equal(new[] { "Yes" }, Values(Step(server, "Is the area safe?")));
            // Only the start is compared, so anything stored after the day does not matter.
            Assert.StartsWith("2024-05-01", Values(Step(server, "Inspection date")).Single());
            Assert.Equal(new[] { "Fair" }, Values(Step(server, "Condition")));
            // Tapping index 2 a second time leaves indices 0 and 1 selected, which the server
            // holds as Rust and Leak.
            Assert.Equal(new[] { "Rust", "Leak" }, Values(Step(server, "Defects")));
        }

        [Fact]
        public void Barcode_comes_from_the_paired_bluetooth_scanner_and_from_the_camera()
        {
            using var server = new StandInServer();
            // Turns Bluetooth on in the settings tab, pairs the first listed device and returns to
            // the schedule. BT-777 arrives from the scanner with no button tapped, while TAG-001
            // comes after the camera scan button.
            var screen = Run(server, SignIn + "item tabLayoutLanding 2\ncheck fragment_settings_switch_bluetooth\ntap fragment_settings_button_bluetooth_value\n"
                + "item dialog_potential_companies_listview_companies 0\ntap button1\nitem tabLayoutLanding 0\n"
                + "item rvSchedule 2\nwait 10 buttonStartJob\ntap buttonStartJob\ntap button1\nwait 10 Wear gloves\n" + ToChecklist + ChecklistToBarcode
                + "scan BT-777\nshow\ntap buttonStepScanBarcode\nscan TAG-001\nshow\ntap buttonInJobNext",
                new Dictionary<string, string> { ["ANDROID_BLUETOOTH_DEVICES"] = "Zebra DS2278=AA:BB:CC:DD:EE:FF" },
                held: () => ServerSteps(server).Any(s => (string)s["StepTitle"] == "Scan the asset tag"));

            var shows = Shows(screen);
            Assert.Contains("toast: Bluetooth scanner connected", screen);
            Assert.Contains("inputStepBarcode EditText \"BT-777\"", shows[0]);
            Assert.Contains("screen: external: barcode scanner", screen);
            Assert.Contains("inputStepBarcode EditText \"TAG-001\"", shows[1]);
            // Only the last scan is sent, so the camera's TAG-001 replaced the scanner's BT-777.
            Assert.Equal(new[] { "TAG-001" }, Values(Step(server, "Scan the asset tag")));
        }

        [Fact]
        public void Photos_and_videos_are_captured_picked_opened_and_deleted()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            // Files under external/DCIM in the app's data folder are what the gallery picker
            // offers.
            Directory.CreateDirectory(Path.Combine(data.Path, "external", "DCIM"));
            File.WriteAllText(Path.Combine(data.Path, "external", "DCIM", "gauge.png"), "picture");
            File.WriteAllText(Path.Combine(data.Path, "external", "DCIM", "pump.mp4"), "video");
            // Picks gauge.png from the gallery and captures a second photo. It then deletes the
            // list item at index 1 after confirming, and picks and opens pump.mp4 before returning
            // with back.
            var screen = Run(server, StartAllSteps + ToPhoto + "tap layout_tap_to_add_photo\ntap button_choose_from_gallery\nshow\ntap gauge.png\n"
                + "tap layout_tap_to_add_photo\ntap button_capture_photo_video\nshow\nitem media_list_photo 1 buttonDeleteResource\ntap button1\nshow\ntap buttonInJobNext\n"
                + "tap layout_tap_to_add_video\ntap button_choose_from_gallery\ntap pump.mp4\nitem media_list_video 0\nback\nshow\ntap buttonInJobNext", null, data,
                () => ServerResource(server, Step(server, "Photo of the gauge")) != null && ServerResource(server, Step(server, "Video of the pump")) != null);

            var shows = Shows(screen);
            Assert.Contains("screen: external: gallery image/*\n  (another app's screen: `back` returns)\n  - Button \"gauge.png\"", shows[0]);
            Assert.Contains("media_list_photo RecyclerView 2 items", shows[1]);
            // The gallery pick shows as Photo.png and the capture as Photo.jpg, so the deletion at
            // index 1 removes the capture.
            Assert.Contains("buttonItemSelection Button \"Photo.png\"", shows[1]);
            Assert.Contains("buttonItemSelection Button \"Photo.jpg\"", shows[1]);
            Assert.Contains("media_list_photo RecyclerView 1 items", shows[2]);
            Assert.DoesNotContain("\"Photo.jpg\"", shows[2]);
            Assert.Matches("screen: external: android.intent.action.VIEW file://\\S+\\.mp4 type=video/mp4", screen);
            Assert.Contains("media_list_video RecyclerView 1 items", shows[3]);
            // The uploaded photo holds the gallery file's text, which shows the kept photo is the
            // picked one.
            Assert.Equal("picture", ServerResource(server, Step(server, "Photo of the gauge")));
            Assert.Equal("video", ServerResource(server, Step(server, "Video of the pump")));
        }

        [Fact]
        public void A_captured_photo_is_annotated_and_the_drawing_kept_as_the_step_image_and_an_annotation_step_shows_the_unsupported_notice()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            // The shows in order: the annotation screen with Reset disabled, Reset enabled after
            // drawing, the photo list after saving, the annotation step's notice, and Supervisor
            // approval.
            var screen = Run(server, StartAllSteps + ToPhoto + "tap layout_tap_to_add_photo\ntap button_capture_photo_video\nitem media_list_photo 0\nshow\n"
                + "tap annotationCanvas\nshow\ntap buttonAnnotationSave\nshow\ntap buttonInJobNext\ntap buttonInJobNext\ntap buttonInJobNext\ntap buttonInJobNext\n"
                + "tap fragment_procedure_step_signature_content_signature_view\ntap buttonInJobNext\nshow\n"
                + "tap buttonInJobNext\nshow", null, data, () => ServerResource(server, Step(server, "Photo of the gauge")) != null);

            var shows = Shows(screen);
            Assert.Contains("screen: AnnotationActivity title=\"Annotate\"", shows[0]);
            Assert.Contains("buttonAnnotationReset Button \"Reset\" disabled", shows[0]);
            Assert.Contains("buttonAnnotationReset Button \"Reset\"\n", shows[1]);
            Assert.Contains("media_list_photo RecyclerView 1 items", shows[2]);
            // The step's single resource id is that of the saved drawing.
            var annotated = (string)Step(server, "Photo of the gauge")["ValueResourceIds"].Single();
            // A copy of the unannotated photo is kept as <id>_original.jpg somewhere under the
            // app's data folder.
            Assert.Single(Directory.GetFiles(data.Path, annotated + "_original.jpg", SearchOption.AllDirectories));
            Assert.NotNull(ServerResource(server, Step(server, "Photo of the gauge")));
            Assert.Contains("LabelStepTitle TextView \"Mark the fault\"", shows[3]);
            Assert.Contains("labelStepNotImplemented TextView \"Annotation steps are not supported on this device.\"", shows[3]);
            Assert.Contains("LabelStepTitle TextView \"Supervisor approval\"", shows[4]);
        }

        [Fact]
        public void Signature_is_required_cleared_and_signed()
        {
            using var server = new StandInServer();
            // Signs, then clears, so going next is refused as empty. After dismissing with
            // button1, it signs again and moves on to "Mark the fault".
            var screen = Run(server, StartAllSteps + ToPhoto + PhotoToSignature + "tap fragment_procedure_step_signature_content_signature_view\n"
                + "tap fragment_procedure_step_signature_content_button_clear\ntap buttonInJobNext\nshow\ntap button1\n"
                + "tap fragment_procedure_step_signature_content_signature_view\ntap buttonInJobNext\nshow",
                held: () => ServerResource(server, Step(server, "Sign off")) != null);

            var shows = Shows(screen);
            Assert.Contains("LabelStepTitle TextView \"Sign off\"", shows[0]);
            Assert.Contains("message=\"A value is required.\"", shows[0]);
            Assert.Contains("LabelStepTitle TextView \"Mark the fault\"", shows[1]);
            Assert.NotNull(ServerResource(server, Step(server, "Sign off")));
        }

        [Fact]
        public void Step_attachments_open_a_file_in_its_viewer_and_a_link_in_the_browser()
        {
            using var server = new StandInServer();
            // No held lambda is passed, so Run uses one DeviceHost.Run. The Welcome step's first
            // asset opens in a viewer; 99 then leads to the out-of-range step, whose attachment is
            // a link.
            var screen = Run(server, StartAllSteps + "tap button1\nitem recyclerAssets 0\nshow\nback\n"
                + "tap buttonInJobNext\ntype inputStepText Alice Archer\ntap buttonInJobNext\ntype inputStepNumber 99\ntap buttonInJobNext\n"
                + "tap buttonInJobAttachments\nshow\nitem recyclerAssets 0\nshow\nback");

            var shows = Shows(screen);
            Assert.Matches("screen: external: android.intent.action.VIEW file://\\S+/welcome.png type=image/png", shows[0]);
            Assert.Contains("textAsset TextView \"pump-manual.url\"", shows[1]);
            Assert.Contains("screen: external: android.intent.action.VIEW https://manuals.example.com/pumps/p100", shows[2]);
            // The transcript's trailing quit line is removed first, so the check sees that the
            // last back returned to InJobActivity.
            Assert.EndsWith("> back\nscreen: InJobActivity", screen.Replace("\n> quit", string.Empty).Trim());
        }

        [Fact]
        public void Notes_are_added_to_a_step_kept_when_reopened_and_sent_with_it()
        {
            using var server = new StandInServer();
            // Opens the notes, saves one and reopens them to see it kept. It then backs out and
            // goes next so the step is sent with its note.
            var screen = Run(server, StartQuickCheck + "tap buttonInJobNotes\nshow\ntype inputNotes Gauge glass cracked\ntap btnSaveNote\n"
                + "tap buttonInJobNotes\nshow\nback\ntap buttonInJobNext",
                held: () => (string)Step(server, "Check the gauge")["Note"] == "Gauge glass cracked");

            var shows = Shows(screen);
            Assert.Contains("inputNotes EditText \"\" hint=\"Add notes for this step\"", shows[0]);
            Assert.Contains("inputNotes EditText \"Gauge glass cracked\"", shows[1]);
            Assert.Equal("Gauge glass cracked", (string)Step(server, "Check the gauge")["Note"]);
        }

        [Fact]
        public void Finished_job_shows_its_completion_screen_its_report_and_restarts_or_returns_to_the_dashboard()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            // Finishes Gauge A and views its report. It restarts, types Gauge B and finishes, then
            // starts a new job and confirms the offered name. The last finish returns to the
            // dashboard.
            var screen = Run(server, StartQuickCheck + FinishQuickCheck + "show\ntap buttonJobCompleteViewReport\nback\n"
                + "tap buttonJobCompleteRestartJob\nwait 10 buttonStartJob\nshow\ntap buttonStartJob\ntype editTextJobName Gauge B\ntap button1\nwait 10 \"Check the gauge\"\n" + FinishQuickCheck
                + "tap buttonJobCompleteStartNewJob\nshow\ntap button1\nwait 10 \"Check the gauge\"\n" + FinishQuickCheck + "tap buttonJobCompleteDashboard\nshow", null, data,
                () => Jobs(server).Count(j => (int)j["Job"]["Metadata"]["Status"] == 3) == 3);

            var shows = Shows(screen);
            Assert.Contains("labelJobCompleteName TextView \"Gauge A is complete.\"", shows[0]);
            Assert.Matches("screen: external: android.intent.action.VIEW file://\\S+/Report.pdf type=application/pdf", screen);
            // The report file is read as text, and the checks look for PDF literal strings such as
            // (Job: Gauge A).
            var report = File.ReadAllText(Directory.GetFiles(data.Path, "Report.pdf", SearchOption.AllDirectories).Single());
            Assert.Contains("(Job: Gauge A)", report);
            Assert.Contains("(Status: Completed)", report);
            Assert.Contains("screen: JobDetailsActivity", shows[1]);
            Assert.Contains("labelTitle TextView \"Quick check\"", shows[1]);
            // The new job offers the previous job's name, so the third job is also named Gauge B.
            Assert.Contains("editTextJobName EditText \"Gauge B\"", shows[2]);
            Assert.Contains("screen: LandingActivity", shows[3]);
            // The dashboard shows no "Existing Jobs" section after the last finish.
            Assert.DoesNotContain("Existing Jobs", shows[3]);
            var jobs = Jobs(server);
            Assert.Equal(new[] { "Gauge A", "Gauge B", "Gauge B" }, jobs.Select(j => (string)j["Job"]["Metadata"]["JobTitle"]));
            Assert.All(jobs, j => Assert.Equal(3, (int)j["Job"]["Metadata"]["Status"]));
        }

        [Fact]
        public void Report_of_a_finished_job_opens_from_its_details_in_the_history()
        {
            using var server = new StandInServer();
            using var data = new TempFolder();
            // From the dashboard, opens the history tab, waits for Gauge A, opens its details and
            // views its report.
            var screen = Run(server, StartQuickCheck + FinishQuickCheck + "tap buttonJobCompleteDashboard\nitem tabLayoutLanding 1\nwait 10 \"Gauge A\"\nitem RecyclerView 0\nwait 10 buttonStartDownloadReport\nshow\n"
                + "tap buttonStartDownloadReport\nshow", null, data);

            var shows = Shows(screen);
            Assert.Contains("labelTitle TextView \"Gauge A\"", shows[0]);
            Assert.Contains("buttonStartDownloadReport Button \"View Report\"", shows[0]);
            Assert.Matches("screen: external: android.intent.action.VIEW file://\\S+/Report.pdf type=application/pdf", shows[1]);
            var report = File.ReadAllText(Directory.GetFiles(data.Path, "Report.pdf", SearchOption.AllDirectories).Single());
            Assert.Contains("(Job: Gauge A)", report);
            // The decision's Yes answer appears in the report text with its indentation.
            Assert.Contains("(   Answer: Yes)", report);
        }

        /// <summary>The person's actions; the app then keeps running until the server holds what the test reads of it (held).</summary>
        private static string Run(StandInServer server, string script, IDictionary<string, string> environment = null, TempFolder data = null, Func<bool> held = null)
        {
            // A folder is made only when the caller passes none, and it is deleted when Run
            // returns. Callers that read files afterwards pass their own.
            using var own = data == null ? new TempFolder() : null;
            // With held, the script runs as one part followed by PhoneRun.Until polling held, so
            // the app keeps running until the server has the data. Without held, the script runs
            // alone.
            return held == null
                ? DeviceHost.Run(DeviceHost.Phone, (data ?? own).Path, script, server.BaseUrl, environment: environment)
                : DeviceHost.RunInParts(DeviceHost.Phone, (data ?? own).Path, server.BaseUrl, environment,
                    (script, () => PhoneRun.Until(held, "the server to hold the job")));
        }

        /// <summary>What each `show` printed, in order.</summary>
        private static string[] Shows(string screen) =>
            screen.Split("> show\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();

        /// <summary>The completed steps the server holds for all jobs, in order.</summary>
        private static List<JToken> ServerSteps(StandInServer server) =>
            Jobs(server).SelectMany(j => j["Job"]["CompletedSteps"]).Select(s => s["SingleStep"].HasValues ? s["SingleStep"] : s["ReportStep"]).ToList();

        /// <summary>
        /// Reads jobs.json from the server's state folder on every call, so each call sees the
        /// latest uploads. Date parsing is off, so dates stay as the exact strings in the file.
        /// </summary>
        private static JArray Jobs(StandInServer server) =>
            JArray.Load(new JsonTextReader(new StringReader(File.ReadAllText(Path.Combine(server.State.Path, "jobs.json")))) { DateParseHandling = DateParseHandling.None });

        /// <summary>
        /// Takes the last step with the title, so a repeated step gives its final answer. It throws
        /// if no step has that title.
        /// </summary>
        private static JToken Step(StandInServer server, string title) => ServerSteps(server).Last(s => (string)s["StepTitle"] == title);

        /// <summary>
        /// Casts each JSON value to a string, in the order the server stored them.
        /// </summary>
        private static string[] Values(JToken step) => step["Values"].Select(v => (string)v).ToArray();

        /// <summary>The content of the step's one resource as the server holds it once fully uploaded.</summary>
        private static string ServerResource(StandInServer server, JToken step)
        {
            // Single throws unless the step has exactly one resource id. The content sits at
            // resources/<id>/content under the server's state folder.
            var file = Path.Combine(server.State.Path, "resources", (string)step["ValueResourceIds"].Single(), "content");
            // Stays null until the file exists, which is what the held lambdas of the media tests
            // poll for.
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }
    }
}
