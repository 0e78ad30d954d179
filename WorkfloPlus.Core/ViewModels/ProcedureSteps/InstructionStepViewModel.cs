/*
 * Represents a step with no input of its own, adding only its analytics name to the behaviour
 * inherited from the base step view model.
 */
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Instruction;
using Cyriro.Mobile.Models.Steps;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class InstructionStepViewModel : BaseStepViewModel
    {
        public override string AnalyticsStepName => "InstructionStep";

        public InstructionStepViewModel(IInstructionStep instructionStep, JobInstanceStepModel jobInstanceStepModel)
            : base(instructionStep, jobInstanceStepModel)
        {
        }
    }
}
