namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Audio
{
    /// <summary>
    /// Audio recording step.
    /// </summary>
    public interface IAudioInputStep : IStepBase
    {
    }
}
