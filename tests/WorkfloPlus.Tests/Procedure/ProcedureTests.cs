/*
 * Checks how a loaded procedure is walked: the first step skips the Start step and renders its
 * text from the job, default and decision connections pick the next step, failed validation
 * follows a No path, value limits are enforced, and groups become either a looping form or inline
 * steps. Each test calls Load for a fresh procedure. SetStep places it on a step and returns that
 * step, which GetNextStep, GetFailPathStep and ValidateStepValues then take as their starting
 * point.
 */
using System.Linq;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.FormStep;
using Cyriro.TextRenderer.Models;
using Xunit;
using static WorkfloPlus.Tests.Doubles.AllSteps;

namespace WorkfloPlus.Tests.Procedure
{
    public class ProcedureTests
    {
        /// <summary>
        /// JobId and Team feed the first step's template, giving "Job **J-42** for team acme."
        /// </summary>
        private static readonly HandlebarJobModel Job = new HandlebarJobModel { JobId = "J-42", Team = "acme" };

        [Fact]
        public void The_first_step_skips_the_start_and_renders_its_template_from_the_job()
        {
            var first = Load().GetFirstStep(Job, null);

            Assert.Equal(Id(2), first.StepId);
            Assert.Equal("Welcome", first.Title);
            Assert.Equal("Job **J-42** for team acme.", first.Description);
        }

        [Fact]
        public void Steps_follow_the_default_connection_and_a_decision_follows_the_chosen_one()
        {
            var procedure = Load();
            var decision = procedure.SetStep(Id(5), Job, null);

            Assert.Equal(Id(3), procedure.GetNextStep(procedure.SetStep(Id(2), Job, null), Job, null).StepId);
            // The decision's connections are listed in order, Yes before No.
            Assert.Equal(new[] { "Yes", "No" }, decision.ConnectionTypeList.ToArray());
            Assert.Equal(Id(6), procedure.GetNextStep(decision, "Yes", Job, null).StepId);
            Assert.Equal(Id(32), procedure.GetNextStep(decision, "No", Job, null).StepId);
        }

        [Fact]
        public void A_failed_validation_follows_No_and_falls_back_to_the_default_without_one()
        {
            var procedure = Load();
            var number = procedure.SetStep(Id(4), Job, null);
            var text = procedure.SetStep(Id(3), Job, null);

            // The number step has a No connection, so its fail path leads to Id(31). The text step
            // has none, so it falls back to its default connection, Id(4).
            Assert.Equal(Id(31), procedure.GetFailPathStep(number, Job, null).StepId);
            Assert.Equal(Id(4), procedure.GetFailPathStep(text, Job, null).StepId);
        }

        [Fact]
        public void Validation_refuses_a_number_out_of_range_and_a_text_over_its_limit()
        {
            var procedure = Load();
            var number = procedure.SetStep(Id(4), Job, null);
            var text = procedure.SetStep(Id(3), Job, null);

            // 75 is outside the number's range and 25 is inside it. 21 characters is over the text
            // limit, a short name passes, and no value at all is refused.
            Assert.False(procedure.ValidateStepValues(number, new[] { "75" }, new string[0]).Success);
            Assert.True(procedure.ValidateStepValues(number, new[] { "25" }, new string[0]).Success);
            Assert.False(procedure.ValidateStepValues(text, new[] { new string('x', 21) }, new string[0]).Success);
            Assert.True(procedure.ValidateStepValues(text, new[] { "Ann Lee" }, new string[0]).Success);
            Assert.False(procedure.ValidateStepValues(text, new string[0], new string[0]).Success);
        }

        [Fact]
        public void A_report_group_becomes_a_looping_form_with_its_children()
        {
            var procedure = Load();
            // IsAssignableFrom both checks the type and returns the step as an IFormStep.
            var form = Assert.IsAssignableFrom<IFormStep>(procedure.GetNextStep(procedure.SetStep(Id(17), Job, null), Job, null));

            Assert.Equal(Id(18), form.StepId);
            Assert.True(form.IsLoopStep);
            Assert.Equal(new[] { Id(41), Id(42) }, form.ChildSteps.Select(s => s.StepId).ToArray());
        }

        [Fact]
        public void A_plain_group_is_walked_inline_to_the_last_step()
        {
            var procedure = Load();
            var inGroup = procedure.GetNextStep(procedure.SetStep(Id(18), Job, null), Job, null);
            var last = procedure.GetNextStep(inGroup, Job, null);

            Assert.Equal(Id(51), inGroup.StepId);
            Assert.False(procedure.IsLastStep(inGroup));
            Assert.Equal(Id(20), last.StepId);
            Assert.True(procedure.IsLastStep(last));
            // This checks the whole loaded procedure, not the current step.
            Assert.True(procedure.ContainsBarcodeSteps());
        }
    }
}
