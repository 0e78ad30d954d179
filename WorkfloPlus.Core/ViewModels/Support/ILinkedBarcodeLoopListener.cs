/*
 * Asynchronously advances to the next loop for the given scanned barcode.
 */
using System.Threading.Tasks;

namespace WorkfloPlus.Core.ViewModels.Support
{
	public interface ILinkedBarcodeLoopListener
	{
		Task GoToNextLoop(string barcode);
	}
}
