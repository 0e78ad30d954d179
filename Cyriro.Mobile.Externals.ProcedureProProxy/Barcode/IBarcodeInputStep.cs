/*
 * Contract for barcode steps: a linked step id and hint text.
 */
using System;

namespace Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Barcode
{
    public interface IBarcodeInputStep : IStepBase
    {
        Guid LinkedStepId { get; }
        string HintText { get; }
    }
}
