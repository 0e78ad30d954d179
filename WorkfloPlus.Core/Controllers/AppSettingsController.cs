/*
 * Hands device settings through to the app settings service, except intranet mode, which is read
 * from the settings service on every call. Setting the connected Bluetooth device writes it to
 * both the app settings service and the app state, so both hold the same device afterwards.
 * Reading the device goes only to the app settings service.
 */
using System.Collections.Generic;
using Cyriro.Mobile.Components.Bluetooth;
using WorkfloPlus.Core.Services;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Device settings are kept by the app settings service (the connected device is mirrored in
    /// the app state); intranet mode is a team setting.
    /// </summary>
    public class AppSettingsController : IAppSettingsController
    {
        private readonly IAppSettingsService _appSettingsService;
        private readonly ISettingsService _settingsService;
        private readonly IAppState _appState;

        public AppSettingsController(IAppSettingsService appSettingsService, ISettingsService settingsService, IAppState appState)
        {
            _appSettingsService = appSettingsService;
            _settingsService = settingsService;
            _appState = appState;
        }

        public bool IsBluetoothEnabled
        {
            get => _appSettingsService.IsBluetoothEnabled;
            set => _appSettingsService.IsBluetoothEnabled = value;
        }

        public BluetoothDevice ConnectedBluetoothDevice
        {
            get => _appSettingsService.ConnectedBluetoothDevice;
            set
            {
                // The service is written first and the app state second, with the same value, so a
                // null clears both.
                _appSettingsService.ConnectedBluetoothDevice = value;
                _appState.ConnectedBluetoothDevice = value;
            }
        }

        public bool IsOptimiseMediaUploadEnabled
        {
            get => _appSettingsService.IsOptimiseMediaUploadEnabled;
            set => _appSettingsService.IsOptimiseMediaUploadEnabled = value;
        }

        /// <summary>
        /// Calls the settings service on every read; nothing is cached here.
        /// </summary>
        public bool IsIntranetModeEnabled => _settingsService.IntranetMode();

        public IList<BluetoothDevice> GetBluetoothDevices()
        {
            return _appSettingsService.GetBluetoothDevices();
        }
    }
}
