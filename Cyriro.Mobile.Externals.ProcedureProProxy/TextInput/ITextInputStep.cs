/*
 * Contract for text steps, exposing hint text and validation helper text.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.TextInput
{
    public interface ITextInputStep : IStepBase
    {
        string HintText { get; }
        string ValidationHelperText { get; }
    }
}
