/*
 * Contract for numeric steps: a quantity controls flag and validation helper text.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Numeric
{
    public interface INumericInputStep : IStepBase
    {
        bool HasQuantityControls { get; }
        string ValidationHelperText { get; }
    }
}
