/*
 * Walks one job instance through the all-steps procedure: start, two steps, a pause, a new
 * controller resuming at the paused step, then stepping to the end and completing. Screen builds
 * the view model that a step's screen would hand back and fills in canned answers by step id. The
 * assertions then read back the stored completed steps, their values, the pause's time events, the
 * final status and the upload that completion queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Checklist;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Decision;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.TimeEvent;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Tests.Doubles;
using Xunit;
using static WorkfloPlus.Tests.Doubles.AllSteps;

namespace WorkfloPlus.Tests.Core
{
    [Collection("Core")]
    public class JobInstanceTests
    {
        /// <summary>
        /// Answers keyed by AllSteps step ids; any step not listed is submitted with an empty value
        /// array.
        /// </summary>
        private static readonly Dictionary<Guid, string[]> Answers = new Dictionary<Guid, string[]>
        {
            [Id(3)] = new[] { "Ann Lee" }, [Id(4)] = new[] { "25" }, [Id(5)] = new[] { "Yes" }, [Id(7)] = new[] { "Good" }
        };

        /// <summary>The step's screen with the test's answer entered, as the step view model factory builds it.</summary>
        private static BaseStepViewModel Screen(IJobInstanceController controller)
        {
            var step = controller.CurrentStep;
            var model = controller.CurrentStepModel;
            // Decision and checklist steps get their specific view models; every other step type
            // falls to the generic one, so no step kind is left unmatched.
            BaseStepViewModel screen = step switch
            {
                IDecisionStep decision => new DecisionStepViewModel(decision, null, model),
                IChecklistInputStep checklist => new ChecklistStepViewModel(checklist, null, model),
                _ => new NotImplementedStepViewModel(step, model)
            };
            // Values are set after construction, so the test's answer replaces whatever the
            // current step model held.
            screen.Values = Answers.TryGetValue(step.StepId, out var values) ? values : new string[0];
            return screen;
        }

        [Fact]
        public async Task A_job_instance_starts_records_step_values_and_time_events_and_completes_with_its_upload_queued()
        {
            using var core = new CoreFixture();
            var instance = await core.StartAllStepsJobAsync("Pump 7");

            var controller = core.Resolve<IJobInstanceController>();
            Assert.True(await controller.Initialize(instance.JobInstanceId));
            Assert.True(await controller.StartOrResumeJobInstance());
            // The procedure's first current step is Id(2), not Id(1).
            Assert.Equal(Id(2), controller.CurrentStep.StepId);
            Assert.True(await controller.NextStep(Screen(controller)));
            Assert.True(await controller.NextStep(Screen(controller)));
            // After advancing past Id(2) and Id(3) the job is paused on Id(4) with "25" entered.
            Assert.True(await controller.Pause(Screen(controller)));

            // A freshly resolved controller shows that the pause position and the entered value
            // were persisted, not just held by the first controller.
            controller = core.Resolve<IJobInstanceController>();
            Assert.True(await controller.Initialize(instance.JobInstanceId));
            Assert.Equal(Id(4), controller.CurrentStep.StepId);
            Assert.Equal(new[] { "25" }, controller.CurrentStepModel.Values);
            Assert.True(await controller.StartOrResumeJobInstance());
            // Steps forward until NextStep returns false; the cap of 40 bounds the loop, and the
            // body is empty because the condition does the work.
            for (var i = 0; i < 40 && await controller.NextStep(Screen(controller)); i++)
            {
            }

            // A null current step is what reaching the end of the procedure looks like here.
            Assert.Null(controller.CurrentStep);
            Assert.True(await controller.CompleteJobInstanceAsync());

            var steps = await core.Resolve<IStepService>().GetCompletedStepsAsync(instance.JobInstanceId);
            // The recorded path runs from 2 to 18, then 51, then 20; step 19 is never completed
            // with these answers.
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 51, 20 }.Select(Id),
                steps.OrderBy(s => s.StepNumber).Select(s => s.StepId));
            Assert.Equal(new[] { "Ann Lee" }, steps.Single(s => s.StepId == Id(3)).Values);
            Assert.Equal(new[] { "Yes" }, steps.Single(s => s.StepId == Id(5)).Values);
            var paused = steps.Single(s => s.StepId == Id(4));
            // The paused step holds two time events which, in key order, are a Stop from the pause
            // followed by a Start from the resume.
            Assert.Equal(new[] { TimeEventStatus.Stop, TimeEventStatus.Start }, paused.TimeEvents.OrderBy(e => e.Key).Select(e => e.Value));
            Assert.Equal(JobInstanceStatus.Completed,
                (await core.Resolve<IJobInstanceService>().GetJobInstanceByJobInstanceIdAsync(instance.JobInstanceId)).Status);
            // Completion queues exactly one job upload; the recording queue never runs it, so the
            // instance still reports as not synchronized.
            Assert.Single(core.SyncQueue.Queued, "JobInstanceUpload");
            Assert.False(await core.Resolve<ISyncJobInstanceService>().HasJobInstanceSynchronizedAsync(instance.JobInstanceId));
        }
    }
}
