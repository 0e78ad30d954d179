/*
 * List adapter that shows Bluetooth device names in a custom spinner cell. The device list is held
 * by reference and replaced as a whole through SetBluetoothDevices, which notifies the attached
 * view to redraw.
 */
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Components.Bluetooth;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace WorkfloPlus.Droid.Fragments.Settings
{
    public class BluetoothDevicesAdapter : BaseAdapter<BluetoothDevice>
    {
        IList<BluetoothDevice> _bluetoothDevices;

        public override BluetoothDevice this[int position]
        {
            get { return _bluetoothDevices[position]; }
        }

        public override int Count
        {
            // Before any list is set the count is zero, so no rows are requested from the null
            // list.
            get { return _bluetoothDevices?.Count ?? 0; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            
            // Reuses the recycled cell when one is passed and inflates the custom spinner cell
            // only otherwise.
            if (convertView == null)
            {
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.custom_spinner_cell, parent, false);
            }

            TextView focusText = convertView.FindViewById<TextView>(Resource.Id.textview_spinner_item);
            focusText.Text =_bluetoothDevices[position].Name;
            return convertView;
        }

        public void SetBluetoothDevices(IList<BluetoothDevice> bluetoothDevices)
        {
            _bluetoothDevices = bluetoothDevices;
            NotifyDataSetChanged();
        }
    }
}
