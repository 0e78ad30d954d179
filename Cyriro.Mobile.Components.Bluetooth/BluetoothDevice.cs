/*
 * Plain data holder that pairs a device's MAC address string with its name.
 */
namespace Cyriro.Mobile.Components.Bluetooth
{
    public class BluetoothDevice
    {
        public string MacAddress { get; set; }
        public string Name { get; set; }
    }
}
