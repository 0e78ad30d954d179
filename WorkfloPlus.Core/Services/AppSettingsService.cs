/*
 * Stores three device preferences under fixed keys in key value storage and passes device listing
 * through to the Bluetooth component. Booleans read as false until first saved, and the connected
 * device reads as null when its key is absent. Setting IsBluetoothEnabled to true also turns the
 * Bluetooth component on, while setting it to false leaves the component's state alone.
 */
using System.Collections.Generic;
using Cyriro.Mobile.Components.Bluetooth;
using Cyriro.Mobile.Components.KeyValueStorage;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Keeps the device preferences in key value storage, persisted so that logging out keeps them.
    /// </summary>
    public class AppSettingsService : IAppSettingsService
    {
        /// <summary>
        /// Renaming these keys would orphan values already saved on devices.
        /// </summary>
        private const string BluetoothEnabledKey = "AppSettings.BluetoothEnabled";
        private const string ConnectedBluetoothDeviceKey = "AppSettings.ConnectedBluetoothDevice";
        private const string OptimiseMediaUploadKey = "AppSettings.OptimiseMediaUpload";

        private readonly IBluetoothComponent _bluetoothComponent;
        private readonly IKeyValueStorage _keyValueStorage;

        public AppSettingsService(IBluetoothComponent bluetoothComponent, IKeyValueStorage keyValueStorage)
        {
            _bluetoothComponent = bluetoothComponent;
            _keyValueStorage = keyValueStorage;
        }

        public bool IsBluetoothEnabled
        {
            get => ReadBool(BluetoothEnabledKey);
            set
            {
                _keyValueStorage.SaveObject(BluetoothEnabledKey, value, true);

                // Using Bluetooth needs the radio, so enabling the feature switches it on.
                if (value && !_bluetoothComponent.IsEnabled)
                {
                    _bluetoothComponent.IsEnabled = true;
                }
            }
        }

        public BluetoothDevice ConnectedBluetoothDevice
        {
            get => _keyValueStorage.ContainsKey(ConnectedBluetoothDeviceKey)
                ? _keyValueStorage.ReadObject<BluetoothDevice>(ConnectedBluetoothDeviceKey)
                : null;
            set
            {
                // A null value removes the key instead of saving null, and the ContainsKey check
                // skips the removal when nothing is stored.
                if (value != null)
                {
                    _keyValueStorage.SaveObject(ConnectedBluetoothDeviceKey, value, true);
                }
                else if (_keyValueStorage.ContainsKey(ConnectedBluetoothDeviceKey))
                {
                    _keyValueStorage.RemoveObject(ConnectedBluetoothDeviceKey);
                }
            }
        }

        public bool IsOptimiseMediaUploadEnabled
        {
            get => ReadBool(OptimiseMediaUploadKey);
            set => _keyValueStorage.SaveObject(OptimiseMediaUploadKey, value, true);
        }

        public IList<BluetoothDevice> GetBluetoothDevices()
        {
            // A null result from the component becomes an empty list, so callers can iterate
            // without a null check.
            return _bluetoothComponent.GetBluetoothDevices() ?? new List<BluetoothDevice>();
        }

        private bool ReadBool(string key)
        {
            // A missing key reads as false; ContainsKey runs first so ReadObject is only called
            // for keys that exist.
            return _keyValueStorage.ContainsKey(key) && _keyValueStorage.ReadObject<bool>(key);
        }
    }
}
