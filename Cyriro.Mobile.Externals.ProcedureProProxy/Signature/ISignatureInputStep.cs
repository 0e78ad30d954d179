namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Signature
{
    /// <summary>
    /// Signature capture step.
    /// </summary>
    public interface ISignatureInputStep : IStepBase
    {
    }
}
