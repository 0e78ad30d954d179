namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Instruction
{
    /// <summary>
    /// Instruction to read and confirm.
    /// </summary>
    public interface IInstructionStep : IStepBase
    {
    }
}
