/*
 * Parameterless notification that a linked barcode step has scanned a barcode.
 */
namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface ILinkedBarcodeStepScannedBarcodeListener
	{
		void LinkedBarcodeStepScannedBarcode();
	}
}
