/*
 * Shows and changes the app's settings by reading and writing through IAppSettingsController and
 * IAppState on every access, so nothing is cached here. Each setter writes to the controller and
 * raises PropertyChanged only when the value really changes. Dialogs are requested by passing one
 * of the alert ids to InvokeShowAlert. Logout is guarded by IsBusy and can stop at a
 * pending-upload confirmation before calling the logout controller. ShareLatestLog passes the
 * logger's current file to the Xamarin.Essentials share sheet.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.Bluetooth;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.LocalizationStrings.Settings;
using Xamarin.Essentials;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// Settings screen: the signed-in user and team, the Bluetooth scanner and its device, media
    /// upload optimisation, sharing the log and signing out.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Ids passed to InvokeShowAlert so the view can tell which dialog to show; the four values
        /// are distinct within this view model.
        /// </summary>
        public const int AlertLogoutError = 1;
        public const int AlertLogout = 2;
        public const int AlertBluetoothDevices = 3;
        public const int AlertOptimiseMediaUpload = 4;

        private readonly IAppSettingsController _appSettingsController;
        private readonly ILogoutController _logoutController;
        private readonly IUploadController _uploadController;
        private readonly IAppState _appState;
        private readonly ILogger _logger;

        public override string AnalyticsScreenName => "Settings";

        /// <summary>
        /// These are read on every get and nothing in this class raises PropertyChanged for them,
        /// so a view sees new values only when it reads them again.
        /// </summary>
        public string Username => _appState.GetNameOrUsername(true);
        public string Teamname => _appState.GetTeamName();
        public bool IsIntranetModeEnabled => _appSettingsController.IsIntranetModeEnabled;
        public BluetoothDevice ConnectedBluetoothDevice => _appSettingsController.ConnectedBluetoothDevice;
        /// <summary>
        /// The localized prompt is used when no device is connected or the connected device has a
        /// null Name.
        /// </summary>
        public string ConnectedBluetoothDeviceName => ConnectedBluetoothDevice?.Name ?? SettingsStrings.SelectBluetoothDevice;

        public bool IsBluetoothEnabled
        {
            get => _appSettingsController.IsBluetoothEnabled;
            set
            {
                // Comparing first means a two-way binding that echoes back the same value neither
                // rewrites the setting nor raises PropertyChanged again.
                if (_appSettingsController.IsBluetoothEnabled == value)
                    return;

                _appSettingsController.IsBluetoothEnabled = value;
                RaisePropertyChanged(nameof(IsBluetoothEnabled));
            }
        }

        /// <summary>
        /// Switching it on explains what the optimisation does.
        /// </summary>
        public bool IsOptimiseMediaUploadEnabled
        {
            get => _appSettingsController.IsOptimiseMediaUploadEnabled;
            set
            {
                // The early return also stops the explanation alert from showing again when true
                // is set while the setting is already on.
                if (_appSettingsController.IsOptimiseMediaUploadEnabled == value)
                    return;

                _appSettingsController.IsOptimiseMediaUploadEnabled = value;
                RaisePropertyChanged(nameof(IsOptimiseMediaUploadEnabled));
                // Only a change from false to true shows the alert; switching the setting off is
                // silent.
                if (value)
                    InvokeShowAlert(AlertOptimiseMediaUpload);
            }
        }

        public SettingsViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController,
            IAppSettingsController appSettingsController, ILogoutController logoutController,
            IUploadController uploadController, IAppState appState, ILogger logger)
            : base(analytics, autoSignoutController)
        {
            _appSettingsController = appSettingsController;
            _logoutController = logoutController;
            _uploadController = uploadController;
            _appState = appState;
            _logger = logger;
        }

        /// <summary>
        /// Returns the controller's list as it is, with no filtering or sorting here.
        /// </summary>
        public IList<BluetoothDevice> GetBluetoothDevices() => _appSettingsController.GetBluetoothDevices();

        /// <summary>
        /// The device picker opens only while Bluetooth scanning is on.
        /// </summary>
        public void ShowBluetoothDevices()
        {
            // While scanning is off the call does nothing, and no alert or message is shown.
            if (IsBluetoothEnabled)
                InvokeShowAlert(AlertBluetoothDevices);
        }

        /// <summary>
        /// null clears the device (Bluetooth switched off).
        /// </summary>
        public void BluetoothDeviceSelected(BluetoothDevice bluetoothDevice)
        {
            _appSettingsController.ConnectedBluetoothDevice = bluetoothDevice;
            // Only the name is announced, so bindings to ConnectedBluetoothDevice itself are not
            // told about the change.
            RaisePropertyChanged(nameof(ConnectedBluetoothDeviceName));
        }

        /// <summary>
        /// With checkPendingUploads, work not yet uploaded (which signing out would leave behind)
        /// is confirmed first; the confirmation calls back with false.
        /// </summary>
        public async Task Logout(bool checkPendingUploads)
        {
            // A second call while one is still running returns at once, so a double tap cannot
            // start two sign-outs or show two alerts.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // When checkPendingUploads is false, the && short-circuits and the
                // outstanding-task query is never made.
                if (checkPendingUploads && await _uploadController.HasOutstandingSyncTasksAsync())
                {
                    InvokeShowAlert(AlertLogout);
                    // The return still runs the finally block, so IsBusy is cleared before the
                    // user answers the alert.
                    return;
                }

                // Only true navigates to LoginViewModel; a false result and a thrown exception
                // both end in AlertLogoutError.
                if (await _logoutController.LogoutAsync())
                {
                    InvokeNavigate<LoginViewModel>();
                    return;
                }

                InvokeShowAlert(AlertLogoutError);
            }
            catch (Exception ex)
            {
                // Failures from the upload check or from the logout are logged and shown as the
                // same error alert, and they are not rethrown.
                _logger.Error("Sign out failed", ex);
                InvokeShowAlert(AlertLogoutError);
            }
            finally
            {
                // The finally block clears IsBusy on every path, including the early returns
                // above.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Hands today's log file to the device's share sheet; nothing happens while there is none.
        /// </summary>
        public async Task ShareLatestLog()
        {
            var logPath = _logger.GetLoggerPath();
            if (string.IsNullOrEmpty(logPath))
                return;

            // The share title is only the file name; for example, a path ending in logs/app.log
            // gives app.log. Exceptions from Share.RequestAsync are not caught here and reach the
            // caller.
            await Share.RequestAsync(new ShareFileRequest { Title = System.IO.Path.GetFileName(logPath), File = new ShareFile(logPath) });
        }
    }
}
