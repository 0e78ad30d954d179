namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps
{
    /// <summary>
    /// Step of a kind the app cannot show.
    /// </summary>
    public interface INotImplementedStep : IStepBase
    {
    }
}
