/*
 * Contract for date/time steps: which parts to display, the allowed date range, and its helper
 * text.
 */
namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.DateTime
{
    public interface IDateTimeInputStep : IStepBase
    {
        bool ShouldDisplayTime { get; }
        bool ShouldDisplayDate { get; }
        System.DateTime MinDate { get; }
        System.DateTime MaxDate { get; }
        string ValidationHelperText { get; }
    }
}
