/*
 * Interface exposing a settable enabled flag and a method that returns a list of BluetoothDevice
 * records.
 */
using System.Collections.Generic;

namespace Cyriro.Mobile.Components.Bluetooth
{
    public interface IBluetoothComponent
    {
        bool IsEnabled { get; set; }

        IList<BluetoothDevice> GetBluetoothDevices();
    }
}
