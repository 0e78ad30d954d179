namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.File
{
    /// <summary>
    /// File upload step.
    /// </summary>
    public interface IFileInputStep : IStepBase
    {
    }
}
