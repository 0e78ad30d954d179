/*
 * Contract for approval steps, exposing the recipients taken from the confirm step.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Approval
{
    public interface IApprovalStep : IStepBase
    {
        string Recipients { get; }
    }
}
