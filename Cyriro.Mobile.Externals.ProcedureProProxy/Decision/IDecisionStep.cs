namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Decision
{
    /// <summary>
    /// Choice between the step's named connections (ConnectionTypeList).
    /// </summary>
    public interface IDecisionStep : IStepBase
    {
    }
}
