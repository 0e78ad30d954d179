/*
 * Contract for checklist steps, exposing their item strings.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Checklist
{
    public interface IChecklistInputStep : IStepBase
    {
        string[] Items { get; }
    }
}
