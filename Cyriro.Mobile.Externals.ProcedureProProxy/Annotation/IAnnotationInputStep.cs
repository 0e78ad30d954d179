/*
 * Contract for steps that name a single asset to annotate.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Annotation
{
    public interface IAnnotationInputStep : IStepBase
    {
        string AssetToAnnotate { get; }
    }
}
