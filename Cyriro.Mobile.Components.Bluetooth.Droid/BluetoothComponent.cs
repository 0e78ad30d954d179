/*
 * Exposes Android's default Bluetooth adapter through IBluetoothComponent. It reports whether the
 * adapter is on, can switch it on or off, and maps bonded devices to the shared BluetoothDevice
 * model by name and address.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using BluetoothDevice = Cyriro.Mobile.Components.Bluetooth.BluetoothDevice;

namespace Cyriro.Mobile.Components.Bluetooth.Droid
{
    /// <summary>
    /// The device's default Bluetooth adapter; a device without one reports Bluetooth off and no devices.
    /// </summary>
    public class BluetoothComponent : IBluetoothComponent
    {
        /// <summary>
        /// Fetched again on every access; it is never cached.
        /// </summary>
        private static BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;

        public bool IsEnabled
        {
            get => Adapter?.IsEnabled ?? false;
            set
            {
                // Setting the current state again, or setting anything when there is no adapter,
                // does nothing.
                if (Adapter == null || Adapter.IsEnabled == value)
                {
                    return;
                }

                if (value)
                {
                    Adapter.Enable();
                }
                else
                {
                    Adapter.Disable();
                }
            }
        }

        /// <summary>
        /// The paired (bonded) devices.
        /// </summary>
        public IList<BluetoothDevice> GetBluetoothDevices()
        {
            // A missing adapter or bonded set gives an empty list, never null.
            var bonded = Adapter?.BondedDevices;
            if (bonded == null)
            {
                return new List<BluetoothDevice>();
            }

            return bonded.Select(d => new BluetoothDevice { Name = d.Name, MacAddress = d.Address }).ToList();
        }
    }
}
