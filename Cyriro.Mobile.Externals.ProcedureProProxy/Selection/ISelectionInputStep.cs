/*
 * Contract for selection steps: the choices, whether custom values are allowed, optional minimum
 * and maximum selection counts, and helper text.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Selection
{
    public interface ISelectionInputStep : IStepBase
    {
        string[] Items { get; }
        bool AllowCustomValue { get; }
        int? MinRequiredSelections { get; }
        int? SelectionLimit { get; }
        string ValidationHelperText { get; }
    }
}
