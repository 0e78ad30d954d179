using System.Linq;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Numeric;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    /// <summary>
    /// Numeric step that may be fed by a linked barcode step in the same form. A quantity step
    /// counts the scans: a new barcode starts the count at 1 and a rescan of the same barcode
    /// adds 1. A plain numeric step is cleared when a new barcode replaces an earlier one and
    /// keeps its value on a rescan.
    /// </summary>
    public abstract class BaseNumericStepViewModel : BaseStepViewModel, IBaseNumericStepViewModel
    {
        private readonly INumericInputStep _numericInputStep;

        public ILinkedBarcodeStepScannedBarcodeListener LinkedBarcodeStepScannedBarcodeListener { get; set; }

        public override string ValidationInfoText => _numericInputStep.ValidationHelperText;

        protected BaseNumericStepViewModel(INumericInputStep numericInputStep, JobInstanceStepModel jobInstanceStepModel)
            : base(numericInputStep, jobInstanceStepModel)
        {
            _numericInputStep = numericInputStep;
        }

        public void HandleLinkedBarcodeStepScannedBarcode(bool isNewBarcode, bool hadPreviousValue)
        {
            if (_numericInputStep.HasQuantityControls)
            {
                // Parsed as the quantity buttons do; text that does not parse counts as 0.
                double.TryParse(Values?.FirstOrDefault(), out var current);
                Values = new[] { $"{(isNewBarcode ? 1 : current + 1)}" };
            }
            else if (isNewBarcode && hadPreviousValue)
            {
                Values = _numericInputStep.GetDefaultValues() ?? new string[] { };
            }

            // The host re-reads Values to show the new number.
            LinkedBarcodeStepScannedBarcodeListener?.LinkedBarcodeStepScannedBarcode();
        }
    }
}
