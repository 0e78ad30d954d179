/*
 * Keeps a serial Bluetooth connection to the scanner chosen in settings on a background task and
 * turns each non-blank line it reads into a scan for the listener. StartScanning creates the
 * cancellation source that marks a live read loop; StopScanning cancels it and closes the socket,
 * which ends the loop. ReadScans connects and reads; on any drop or error it closes the socket and
 * retries after a pause, counting consecutive failures. Every listener call is posted to the main
 * looper through Notify, which drops the call if that loop was cancelled by then.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.OS;
using Cyriro.Mobile.Application.Support.Logging;
using WorkfloPlus.Core.Controllers;

namespace WorkfloPlus.Droid
{
    /// <summary>
    /// The Bluetooth barcode scanner chosen in settings, read over a serial (SPP) connection: each
    /// line it sends is one scan. A dropped connection is retried a few times before the listener
    /// hears of the failure. Listener calls arrive on the main thread.
    /// </summary>
    public class BluetoothScanner : IBluetoothScanner
    {
        private const string SerialPortProfileUuid = "00001101-0000-1000-8000-00805F9B34FB";
        private const int MaxReconnectAttempts = 3;
        private const int ReconnectDelayMs = 2000;

        private readonly IAppSettingsController _appSettingsController;
        private readonly ILogger _logger;
        private readonly Handler _mainThread = new Handler(Looper.MainLooper);
        private IScannerListener _listener;
        private CancellationTokenSource _scanning;
        private BluetoothSocket _socket;

        public BluetoothScanner(IAppSettingsController appSettingsController, ILogger logger)
        {
            _appSettingsController = appSettingsController;
            _logger = logger;
        }

        /// <summary>
        /// The settings' Bluetooth scanner switch.
        /// </summary>
        public bool IsEnabled
        {
            get => _appSettingsController.IsBluetoothEnabled;
            set => _appSettingsController.IsBluetoothEnabled = value;
        }

        public void SetListener(IScannerListener scannerListener)
        {
            _listener = scannerListener;
        }

        /// <summary>
        /// Connects to the chosen device and reads until StopScanning; does nothing while switched
        /// off or already scanning.
        /// </summary>
        public void StartScanning()
        {
            // While _scanning is set a read loop is live; it goes back to null through
            // StopScanning or when ReadScans gives up, so a later call can start again.
            if (!IsEnabled || _scanning != null)
                return;

            _scanning = new CancellationTokenSource();
            var token = _scanning.Token;
            Task.Run(() => ReadScans(token), token);
        }

        public void StopScanning()
        {
            _scanning?.Cancel();
            _scanning = null;
            CloseSocket();
        }

        private async Task ReadScans(CancellationToken token)
        {
            var failures = 0;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    Connect();
                    // Reset only after a successful connect, so the limit counts consecutive
                    // failures; a connection that later ends starts counting again from one.
                    failures = 0;
                    Notify(token, l => l.OnDeviceConnected());

                    using (var reader = new StreamReader(_socket.InputStream))
                    {
                        string line;
                        while (!token.IsCancellationRequested && (line = reader.ReadLine()) != null)
                        {
                            var scan = line.Trim();
                            if (scan.Length > 0)
                                Notify(token, l => l.OnScan(scan));
                        }
                    }
                }
                catch (Exception ex) when (!token.IsCancellationRequested)
                {
                    _logger.Warn($"Bluetooth scanner connection failed: {ex.Message}");
                }

                CloseSocket();
                if (token.IsCancellationRequested)
                    return;

                // A stream that simply ends counts as a failure just as an exception does. With
                // MaxReconnectAttempts at 3, failures 1 to 3 each report reconnecting, and the
                // fourth clears _scanning and reports OnConnectionFailure.
                if (++failures > MaxReconnectAttempts)
                {
                    _scanning = null;
                    // CancellationToken.None keeps this call from being dropped if StopScanning
                    // lands before the post runs.
                    Notify(CancellationToken.None, l => l.OnConnectionFailure());
                    return;
                }

                Notify(token, l => l.OnReconnectingToDevice());
                // The empty continuation absorbs the delay's cancellation, so a StopScanning
                // during the pause ends the loop through the while test instead of by throwing.
                await Task.Delay(ReconnectDelayMs, token).ContinueWith(_ => { });
            }
        }

        private void Connect()
        {
            var chosen = _appSettingsController.ConnectedBluetoothDevice
                ?? throw new InvalidOperationException("No Bluetooth scanner is chosen in settings");
            // The match is by MAC address among bonded devices only; with no adapter this gives
            // the same not-paired error.
            var device = BluetoothAdapter.DefaultAdapter?.BondedDevices?.FirstOrDefault(d => d.Address == chosen.MacAddress)
                ?? throw new InvalidOperationException($"{chosen.Name} is not paired");

            _socket = device.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString(SerialPortProfileUuid));
            // This blocks the background thread until the link is up, or it throws.
            _socket.Connect();
        }

        private void CloseSocket()
        {
            var socket = _socket;
            // The field is cleared before closing so later reads of it see no socket; a Close that
            // throws is only logged.
            _socket = null;
            try
            {
                socket?.Close();
            }
            catch (Exception ex)
            {
                _logger.Debug($"Closing the Bluetooth scanner connection: {ex.Message}");
            }
        }

        private void Notify(CancellationToken token, Action<IScannerListener> call)
        {
            _mainThread.Post(() =>
            {
                // The token and listener are checked when the post runs, not when it is queued.
                // Scans queued before StopScanning are dropped, and each call goes to whichever
                // listener is set at that moment.
                if (!token.IsCancellationRequested && _listener != null)
                    call(_listener);
            });
        }
    }
}
