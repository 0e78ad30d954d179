namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    /// <summary>
    /// Numeric step shown with quantity (plus and minus) controls.
    /// </summary>
    public interface INumericQuantityStepViewModel : IBaseNumericStepViewModel
    {
    }
}
