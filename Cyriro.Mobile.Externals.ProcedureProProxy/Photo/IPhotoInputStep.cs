namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Photo
{
    /// <summary>
    /// Photo capture step.
    /// </summary>
    public interface IPhotoInputStep : IStepBase
    {
    }
}
