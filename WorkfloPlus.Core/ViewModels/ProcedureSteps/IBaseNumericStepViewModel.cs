/*
 * Numeric step contract that reacts when a linked barcode step scans. It is told whether the
 * barcode is new and whether a value already existed.
 */
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
	public interface IBaseNumericStepViewModel : IBaseStepViewModel
	{
		ILinkedBarcodeStepScannedBarcodeListener LinkedBarcodeStepScannedBarcodeListener { get; set; }

		void HandleLinkedBarcodeStepScannedBarcode(
			bool isNewBarcode,
			bool hadPreviousValue);
	}
}
