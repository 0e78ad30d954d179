// The phone app's own screen rules, through its real classes on the Android stand-in: the
// dashboard list's rows, the transfer list's letter headers and the fragment made for each step.
extern alias realwear;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Steps;
using Cyriro.Mobile.Models.WorkSummary;
using Cyriro.TextRenderer.Models;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using WorkfloPlus.Droid.Activities.TransferJob;
using WorkfloPlus.Droid.Factories;
using WorkfloPlus.Droid.Fragments.ProcedureSteps;
using WorkfloPlus.Droid.Fragments.ProcedureSteps.ChecklistStep;
using WorkfloPlus.Droid.Fragments.ProcedureSteps.DecisionSteps;
using WorkfloPlus.Droid.Fragments.ProcedureSteps.MediaStep;
using WorkfloPlus.Droid.Fragments.ProcedureSteps.SelectionStep;
using WorkfloPlus.Droid.Fragments.Schedule;
using WorkfloPlus.Tests.Doubles;
using Xunit;
using DroidResource = WorkfloPlus.Droid.Resource;

namespace WorkfloPlus.Tests.Phone
{
    /// <summary>
    /// Tests in this collection share the static App.Container, which each test sets and then
    /// clears, so they are grouped to keep them from overlapping.
    /// </summary>
    [Collection("App.Container")]
    public class PhoneScreenTests : IDisposable
    {
        public PhoneScreenTests()
        {
            // xUnit builds a new instance for each test, so every test starts with the realwear
            // app's resource assembly passed to ResTable.HideApp.
            ResTable.HideApp(typeof(realwear::WorkfloPlus.Realwear.Resource).Assembly);
        }


        [Fact]
        public void Dashboard_list_shows_the_sync_row_then_suggestions_scheduled_and_existing_jobs_each_under_its_header()
        {
            var adapter = ScheduleAdapter();
            // The sync text given here is what the first expected row reads, "SyncStatus: 2
            // items".
            adapter.UpdateSyncStatus(true, "2 items", false);
            adapter.UpdateWorkSummaries(new List<WorkSummaryModel> { new WorkSummaryModel { Title = "Pump A", Date = DateTime.Now }, new WorkSummaryModel { Title = "Pump B", Date = DateTime.Now } });
            adapter.UpdateWorkSuggestions(new List<WorkflowSuggestionModel> { new WorkflowSuggestionModel { Title = "Quick check" } });
            adapter.UpdateWorkScheduledJobs(new List<WorkSummaryScheduledJobModel> { new WorkSummaryScheduledJobModel { Title = "Weekly" } });

            // Rows come out in a fixed order (sync, suggestions, scheduled, existing), not in the
            // order the update calls were made: summaries were set first yet show last.
            Assert.Equal(new[]
            {
                "SyncStatus: 2 items", "Header: Suggested Jobs", "Suggestion: Quick check", "Header: Scheduled Jobs", "ScheduledJob: Weekly",
                "Header: Existing Jobs", "Workflow: Pump A", "Workflow: Pump B"
            }, Rows(adapter, DroidResource.Id.label_sync_text, DroidResource.Id.label_name));
        }

        [Fact]
        public void Dashboard_list_shows_loading_rows_until_loaded_and_then_the_no_jobs_row_under_any_sync_row()
        {
            var adapter = ScheduleAdapter();
            // Before any work summaries arrive, the list holds five loader rows.
            Assert.Equal(Enumerable.Repeat(ItemType.Loader, 5), Kinds(adapter));

            adapter.UpdateWorkSummaries(new List<WorkSummaryModel>());
            // An empty summary list is a loaded state: the loaders give way to one NoJobs row.
            Assert.Equal(new[] { ItemType.NoJobs }, Kinds(adapter));

            adapter.UpdateSyncStatus(true, "170.9KB pending", false);
            // A sync row set after loading goes above the NoJobs row, not below it.
            Assert.Equal(new[] { ItemType.SyncStatus, ItemType.NoJobs }, Kinds(adapter));
        }

        [Fact]
        public void Transfer_list_puts_users_under_letter_headers_and_names_starting_with_a_digit_under_a_hash()
        {
            // Only the user rows are checked, so no argument is given to the adapter's
            // constructor.
            var adapter = new TransferJobAdapter(null);
            adapter.SetUsers(new[] { "alice", "Andy", "bob", "1st shift", "2nd shift" }.Select(n => new User { Username = n }).ToList());

            // "alice" and "Andy" share one lower-case "a" header, so grouping ignores case; both
            // digit names share one "#" header. The prefix up to ": " is cut off so that only the
            // texts are compared.
            Assert.Equal(new[] { "a", "alice", "Andy", "b", "bob", "#", "1st shift", "2nd shift" },
                Rows(adapter, DroidResource.Id.label_group_header_text, DroidResource.Id.label_username).Select(r => r.Substring(r.IndexOf(": ") + 2)));
        }

        [Fact]
        public void Step_fragment_factory_gives_each_step_kind_its_fragment()
        {
            // The fixture is disposed when the test ends; the step view model factory and
            // controllers below are resolved from App.Container.
            using var core = new CoreFixture();
            var procedure = AllSteps.Load();
            var stepViewModels = App.Container.Resolve<IStepViewModelFactory>();
            var fragments = new StepViewFragmentFactory();
            var jobInstance = new JobInstanceModel { JobInstanceId = Guid.NewGuid(), JobId = Guid.NewGuid(), Name = "Pump check" };

            var chosen = new List<string>();
            // Each number picks one step of the loaded procedure; the expected list below holds
            // one top-level entry for each of these 14 numbers, in order.
            foreach (var n in new[] { 2, 3, 4, 5, 6, 7, 9, 10, 11, 12, 13, 15, 17, 18 })
            {
                var step = procedure.SetStep(AllSteps.Id(n), new HandlebarJobModel(), null);
                var stepViewModel = stepViewModels.CreateStepViewModel(step, jobInstance, App.Container.Resolve<IJobInstanceController>(), null,
                    new JobInstanceStepModel { StepId = step.StepId, Metadata = new Dictionary<string, string>() }, null, App.Container.Resolve<IAppSettingsController>());
                chosen.Add(fragments.CreateStepView(stepViewModel, null).GetType().Name);
                // A form step's child view models get their own fragments, listed right after the
                // form's entry and indented by two spaces.
                if (stepViewModel is FormStepViewModel form)
                    chosen.AddRange(form.ChildStepViewModels.Select(c => "  " + fragments.CreateStepView(c, null).GetType().Name));
            }

            // 14 top-level fragments plus the form's two children make 16 entries; two steps map
            // to MediaStepFragment and two to NotImplementedStepFragment.
            Assert.Equal(new[]
            {
                nameof(InstructionStepFragment), nameof(TextInputStepFragment), nameof(NumericStepFragment), nameof(DecisionStepFragment),
                nameof(DateTimeInputStepFragment), nameof(SelectionStepFragment), nameof(ChecklistStepFragment), nameof(BarcodeStepFragment),
                nameof(MediaStepFragment), nameof(MediaStepFragment), nameof(NotImplementedStepFragment), nameof(SignatureStepFragment),
                nameof(NotImplementedStepFragment), nameof(FormStepFragment), "  " + nameof(TextInputStepFragment), "  " + nameof(NumericQuantityStepFragment)
            }, chosen);
        }

        /// <summary>
        /// Runs after every test, so the next test never sees this one's container; the null check
        /// covers tests that never set one, such as the transfer list test.
        /// </summary>
        public void Dispose()
        {
            App.Container?.Dispose();
            App.Container = null;
        }

        private static ScheduleAdapter ScheduleAdapter()
        {
            // The container holds only the date formatter registration.
            var builder = new ContainerBuilder();
            builder.RegisterType<DateTimeFormatter>().As<IDateTimeFormatter>();
            App.Container = builder.Build();
            return new ScheduleAdapter(Device.App, null);
        }

        /// <summary>
        /// Reads each position's view type straight from the adapter, with no layout pass, so
        /// loader rows can be counted before any data is set.
        /// </summary>
        private static IEnumerable<ItemType> Kinds(ScheduleAdapter adapter) =>
            Enumerable.Range(0, adapter.ItemCount).Select(i => (ItemType)adapter.GetItemViewType(i));

        /// <summary>
        /// The rows a RecyclerView shows for the adapter: each holder's kind (view type) and text.
        /// </summary>
        private static IEnumerable<string> Rows(RecyclerView.Adapter adapter, params int[] textIds)
        {
            // The adapter is attached to a RecyclerView with a linear layout manager and laid out,
            // so its holders are those the list shows.
            var list = new RecyclerView(Device.App);
            list.SetLayoutManager(new LinearLayoutManager(Device.App));
            list.SetAdapter(adapter);
            list.LayoutItems();
            return list.Holders.Select((h, i) =>
            {
                // Schedule rows are named by their ItemType; other adapters' rows by their holder
                // class.
                var kind = adapter is ScheduleAdapter ? ((ItemType)adapter.GetItemViewType(i)).ToString() : h.GetType().Name;
                // Row kinds keep their text under different ids (the sync row under
                // label_sync_text, others under label_name), so the first id that finds a TextView
                // in the holder wins.
                var text = textIds.Select(id => h.ItemView.FindViewById(id)).OfType<TextView>().First().Text;
                return $"{kind}: {text}";
            }).ToList();
        }
    }
}
