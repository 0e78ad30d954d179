/*
 * Contracts for a Bluetooth scanner that can be switched on and off, started and stopped, and for
 * a listener that receives scans and connection events.
 */
using Android.Content;

namespace WorkfloPlus.Droid
{
    public interface IBluetoothScanner
    {
        bool IsEnabled { get; set; }

        void SetListener(IScannerListener scannerListener);
        void StartScanning();
        void StopScanning();
    }

    public interface IScannerListener
    {
        void OnScan(string scannedString);

        void OnReconnectingToDevice();

        void OnConnectionFailure();

        void OnDeviceConnected();
    }
}
