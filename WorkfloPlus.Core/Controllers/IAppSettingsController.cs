/*
 * Contract for app settings: Bluetooth on or off, the connected device, media upload optimisation,
 * and an intranet mode flag.
 */
namespace WorkfloPlus.Core.Controllers {
    using Cyriro.Mobile.Components.Bluetooth;
    using System.Collections.Generic;

    public interface IAppSettingsController {
        bool IsBluetoothEnabled { get; set; }
        BluetoothDevice ConnectedBluetoothDevice { get; set; }
        bool IsOptimiseMediaUploadEnabled { get; set; }

        IList<BluetoothDevice> GetBluetoothDevices();

        /// <summary>
        /// Read-only here, unlike the other settings.
        /// </summary>
        bool IsIntranetModeEnabled { get; }
    }
}
