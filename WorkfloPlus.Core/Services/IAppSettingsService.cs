/*
 * Exposes app-level toggles for Bluetooth and media upload optimisation, plus the connected
 * Bluetooth device and a list of devices.
 */
using Cyriro.Mobile.Components.Bluetooth;
using System.Collections.Generic;

namespace WorkfloPlus.Core.Services
{
    public interface IAppSettingsService
    {
        bool IsBluetoothEnabled { get; set; }

        BluetoothDevice ConnectedBluetoothDevice { get; set; }

        bool IsOptimiseMediaUploadEnabled { get; set; }

        IList<BluetoothDevice> GetBluetoothDevices();
    }
}
