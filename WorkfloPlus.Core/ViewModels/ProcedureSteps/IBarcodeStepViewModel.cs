/*
 * Extends the base step contract with barcode scan handling, a scan listener, hint text, an
 * editable flag and a linked step id.
 */
using System;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
	public interface IBarcodeStepViewModel : IBaseStepViewModel
	{
		IBarcodeScannedListener BarcodeScannedListener { get; set; }

		string HintText { get; }

		Guid LinkedStepId { get; }

		bool BarcodeEditable { get; set; }
		void HandleBarcodeScanned(string barcode);
	}
}
