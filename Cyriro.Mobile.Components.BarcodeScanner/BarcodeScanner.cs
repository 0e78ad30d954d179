using Cyriro.Mobile.Application.Support.Logging;
using System.Threading.Tasks;
using ZXing.Mobile;

namespace Cyriro.Mobile.Components.BarcodeScanner
{
    /// <summary>
    /// Interface for the barcode scanner
    /// </summary>
    public interface IBarcodeScanner
    {
        /// <summary>
        /// Scans a barcode using the find device
        /// </summary>
        /// <returns>A string containing the found barcode contents</returns>
        Task<string> ScanAsync();
    }

    /// <summary>
    /// Default implementation of <see cref="IBarcodeScanner"/>
    /// </summary>
    public class BarcodeScanner : IBarcodeScanner
    {
        private readonly ILogger _logger;
        private readonly MobileBarcodeScanner _barcodeScanner;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger">Logger for logging</param>
        public BarcodeScanner(ILogger logger)
        {
            _logger = logger;
            // One scanner instance is created per component and reused for every ScanAsync call.
            _barcodeScanner = new MobileBarcodeScanner();
        }

        /// <summary>
        /// Scans a barcode using the find device
        /// </summary>
        /// <returns>A string containing the found barcode contents</returns>
        public async Task<string> ScanAsync()
        {
            // Starts empty so that any failure in the try block returns an empty string rather
            // than throwing.
            string barcodeString = string.Empty;
            try
            {
                var scanResult = await _barcodeScanner.Scan();
                // If Scan returns null, reading Text throws here and the catch handles it, so the
                // caller gets an empty string.
                barcodeString = scanResult.Text;
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown, so callers cannot tell a failed scan
                // apart from a barcode with empty text.
                _logger.Error("An error occured while trying to scan a barcode.", ex);
            }

            return barcodeString;
        }
    }
}
