/*
 * Callback that receives the scanning step's view model, the new barcode and the previous barcode.
 */
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface IBarcodeScannedListener
	{
		void BarcodeScanned(IBarcodeStepViewModel barcodeStepViewModel, string barcode, string oldBarcode);
	}
}
