/*
 * Runs one whole job through InJobViewModel on the AllSteps workflow, with ScreenHost recording
 * the warnings, alerts and navigations the view model raises. The test answers each step in order
 * through its step view model. It checks that invalid input is refused with a single alert, and
 * that changing a decision discards the branch first taken. It also checks that each pass of a
 * loop form is recorded as its own completed step. At the end, completion must navigate once to
 * JobCompleteViewModel and store the answers given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Models.Job;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Tests.Doubles;
using Xunit;
using static WorkfloPlus.Tests.Doubles.AllSteps;

namespace WorkfloPlus.Tests.ViewModels
{
    [Collection("App.Container")]
    public class InJobViewModelTests
    {
        [Fact]
        public async Task A_job_runs_from_its_first_step_over_a_decision_and_a_loop_form_to_completion()
        {
            using var core = new CoreFixture();
            var jobInstanceId = (await core.StartAllStepsJobAsync("Pump check")).JobInstanceId;
            var jobInstances = core.Resolve<IJobInstanceService>();
            var host = new ScreenHost();
            var viewModel = core.Screen<InJobViewModel>(host);

            // Initialize opens the job at its first shown step, and the host collects the warning
            // that step carries.
            Assert.True(await viewModel.Initialize(jobInstanceId));
            Assert.Equal(Id(2), viewModel.CurrentStepViewModel.Id);
            Assert.Equal(new[] { "Wear gloves." }, host.Warnings);
            await viewModel.GoToNextStepAsync();
            // "A" fails this step's validation: the view model stays on the step, raises
            // InvalidInputAlertId and flags the step as failed.
            viewModel.CurrentStepViewModel.TrimAndSetSingularValue("A");
            await viewModel.GoToNextStepAsync();
            Assert.Equal(new[] { InJobViewModel.InvalidInputAlertId }, host.Alerts);
            Assert.True(viewModel.CurrentStepViewModel.ValidationFailed);
            viewModel.CurrentStepViewModel.TrimAndSetSingularValue("Ann Lee");
            await viewModel.GoToNextStepAsync();
            viewModel.CurrentStepViewModel.TrimAndSetSingularValue("25");
            await viewModel.GoToNextStepAsync();

            // The decision: "No" leads aside; back on it, "Yes" replaces that path.
            viewModel.UpdateNotes("Area cordoned");
            // Notes are set before the choice so they stay attached to the decision step.
            await ((DecisionStepViewModel)viewModel.CurrentStepViewModel).DecisionSelected("No");
            Assert.Equal(Id(32), viewModel.CurrentStepViewModel.Id);
            // Going back from the "No" branch returns to the decision with its notes kept.
            await viewModel.GoToPreviousStepAsync();
            Assert.Equal("Area cordoned", viewModel.CurrentStepViewModel.Notes);
            // Choosing "Yes" replaces the path taken with "No", so Id(32) is never recorded as
            // completed.
            await ((DecisionStepViewModel)viewModel.CurrentStepViewModel).DecisionSelected("Yes");
            Assert.Equal(Id(6), viewModel.CurrentStepViewModel.Id);

            // Answers are keyed by step. Steps in resourceSteps need a resource id before they
            // pass, and checklist steps are confirmed instead of advanced.
            var answers = new Dictionary<Guid, string> { [Id(6)] = "2024-05-01", [Id(7)] = "Good", [Id(8)] = "Rust", [Id(10)] = "TAG-1" };
            var resourceSteps = new[] { Id(11), Id(15), Id(16) };
            // At most 20 moves, so a step that refuses to advance fails the test instead of
            // hanging; the walk stops on reaching the loop form, Id(18).
            for (var i = 0; i < 20 && viewModel.CurrentStepViewModel.Id != Id(18); i++)
            {
                var step = viewModel.CurrentStepViewModel;
                if (answers.TryGetValue(step.Id, out var answer))
                    step.TrimAndSetSingularValue(answer);
                if (resourceSteps.Contains(step.Id))
                    step.ValueResourceIds = new[] { Guid.NewGuid().ToString() };
                if (step is ChecklistStepViewModel checklist)
                    await checklist.ChecklistCompleteConfirmAsync();
                else
                    await viewModel.GoToNextStepAsync();
            }

            // The loop form: two readings, back to the first and forward again.
            Assert.True(viewModel.IsLoopStep);
            FillForm(viewModel, "Meter A", "5");
            await viewModel.NextLoopAsync();
            // The title counts passes: after NextLoopAsync the form is on its second of two.
            Assert.Equal("Readings - 2/2", ((FormStepViewModel)viewModel.CurrentStepViewModel).TitleText);
            FillForm(viewModel, "Meter B", "7");
            // Going back from pass two shows pass one's saved reading.
            await viewModel.GoToPreviousStepAsync();
            Assert.Equal(new[] { "Meter A" }, ((FormStepViewModel)viewModel.CurrentStepViewModel).ChildStepViewModels.First().Values);
            // Moving forward again keeps pass two's reading instead of clearing it.
            await viewModel.NextLoopAsync();
            Assert.Equal(new[] { "Meter B" }, ((FormStepViewModel)viewModel.CurrentStepViewModel).ChildStepViewModels.First().Values);
            await viewModel.GoToNextStepAsync();
            Assert.Equal(Id(51), viewModel.CurrentStepViewModel.Id);
            await viewModel.GoToNextStepAsync();
            await viewModel.GoToNextStepAsync();

            // The only navigation is to JobCompleteViewModel, with the job instance id as its
            // parameter.
            Assert.Equal((typeof(JobCompleteViewModel), (object)jobInstanceId), Assert.Single(host.Navigations));
            Assert.Equal(JobInstanceStatus.Completed, (await jobInstances.GetJobInstanceByJobInstanceIdAsync(jobInstanceId)).Status);
            var completed = await core.Resolve<IStepService>().GetCompletedStepsAsync(jobInstanceId);
            var decision = Assert.Single(completed, x => x.StepId == Id(5));
            Assert.Equal(new[] { "Yes" }, decision.Values);
            Assert.Equal("Area cordoned", decision.Notes);
            Assert.DoesNotContain(completed, x => x.StepId == Id(32));
            // The two passes of the loop form give two completed entries for Id(18).
            Assert.Equal(2, completed.Count(x => x.StepId == Id(18)));
            // The single alert is the invalid input from earlier; no other step raised one.
            Assert.Single(host.Alerts);
        }

        /// <summary>
        /// Fills the current form's first two child fields, name then value; it assumes the current
        /// step is a FormStepViewModel with at least two children.
        /// </summary>
        private static void FillForm(InJobViewModel viewModel, string name, string value)
        {
            var children = ((FormStepViewModel)viewModel.CurrentStepViewModel).ChildStepViewModels.ToList();
            children[0].TrimAndSetSingularValue(name);
            children[1].TrimAndSetSingularValue(value);
        }
    }
}
