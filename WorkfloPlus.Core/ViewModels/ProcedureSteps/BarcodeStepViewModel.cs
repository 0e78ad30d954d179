using System;
using System.Linq;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Barcode;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    /// <summary>
    /// Barcode step: a scan becomes the step's single value. When the step is linked to another
    /// step in its form, the listener (the form) hears about each scan with the previous value.
    /// </summary>
    public class BarcodeStepViewModel : BaseStepViewModel, IBarcodeStepViewModel
    {
        private readonly IBarcodeInputStep _barcodeInputStep;

        public IBarcodeScannedListener BarcodeScannedListener { get; set; }

        public string HintText => _barcodeInputStep.HintText;

        public Guid LinkedStepId => _barcodeInputStep.LinkedStepId;

        /// <summary>
        /// False when the value may only change by scanning (linked barcodes in loop forms).
        /// </summary>
        public bool BarcodeEditable { get; set; } = true;

        public override string AnalyticsStepName => "BarcodeInputStep";

        public BarcodeStepViewModel(IBarcodeInputStep barcodeInputStep, JobInstanceStepModel jobInstanceStepModel)
            : base(barcodeInputStep, jobInstanceStepModel)
        {
            _barcodeInputStep = barcodeInputStep;
        }

        public void HandleBarcodeScanned(string barcode)
        {
            var oldBarcode = Values?.FirstOrDefault();

            TrimAndSetSingularValue(barcode);

            // The stored (trimmed) value is passed on, so a rescan with extra spaces is not new.
            BarcodeScannedListener?.BarcodeScanned(this, Values.FirstOrDefault() ?? string.Empty, oldBarcode);
        }
    }
}
