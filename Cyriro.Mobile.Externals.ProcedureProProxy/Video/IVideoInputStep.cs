namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Video
{
    /// <summary>
    /// Video capture step.
    /// </summary>
    public interface IVideoInputStep : IStepBase
    {
    }
}
