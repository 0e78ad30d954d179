// Stand-in for Android.Bluetooth and Android.Locations (Mono.Android): a Bluetooth radio that
// switches on and off, paired with the devices named in ANDROID_BLUETOOTH_DEVICES
// ("Name=AA:BB:CC:DD:EE:FF;..."; a serial socket to one receives the host's `scan` lines), and a
// location manager whose fix comes from ANDROID_LOCATION ("latitude,longitude"; no fix without
// it), delivered to listeners on the main queue.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, string address) { Name = name; Address = address; }
        public string Name { get; }
        public string Address { get; }

        /// <summary>
        /// The uuid is not used in this stub, and the socket reaches any paired device; on Android
        /// the UUID picks the service record that the RFCOMM socket connects to.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
    }

    /// <summary>
    /// A serial connection to a paired device, taken to be a barcode scanner: while one is
    /// connected, the host's `scan TEXT` (with no camera scanner open) arrives on it as a line.
    /// </summary>
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private static readonly List<BluetoothSocket> Connected = new List<BluetoothSocket>();
        private readonly System.Collections.Concurrent.BlockingCollection<byte[]> _received = new System.Collections.Concurrent.BlockingCollection<byte[]>();

        internal BluetoothSocket(BluetoothDevice device) { RemoteDevice = device; InputStream = new ReceiveStream(_received); }

        public BluetoothDevice RemoteDevice { get; }
        public bool IsConnected { get; private set; }
        public System.IO.Stream InputStream { get; }

        /// <summary>Fails unless the radio is on and the device is paired.</summary>
        public void Connect()
        {
            if (!BluetoothAdapter.DefaultAdapter.BondedDevices.Any(d => d.Address == RemoteDevice.Address))
                throw new System.IO.IOException("read failed, socket might closed or timeout");
            IsConnected = true;
            lock (Connected) Connected.Add(this);
            Device.Debug("bluetooth: connected to " + RemoteDevice.Name);
        }

        public void Close()
        {
            IsConnected = false;
            lock (Connected) Connected.Remove(this);
            if (!_received.IsAddingCompleted) _received.CompleteAdding();
        }

        protected override void Dispose(bool disposing) => Close();

        internal static bool AnyConnected { get { lock (Connected) return Connected.Count > 0; } }

        internal static bool Receive(string text)
        {
            BluetoothSocket socket;
            lock (Connected) socket = Connected.LastOrDefault();
            if (socket == null) return false;
            socket._received.Add(System.Text.Encoding.UTF8.GetBytes(text + "\r\n"));
            return true;
        }

        /// <summary>Reads block until data arrives; a closed socket fails the read, as on Android.</summary>
        private sealed class ReceiveStream : System.IO.Stream
        {
            private readonly System.Collections.Concurrent.BlockingCollection<byte[]> _source;
            private byte[] _pending = new byte[0];
            private int _offset;

            public ReceiveStream(System.Collections.Concurrent.BlockingCollection<byte[]> source) { _source = source; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_offset >= _pending.Length)
                {
                    if (!_source.TryTake(out _pending, System.Threading.Timeout.Infinite)) throw new System.IO.IOException("socket closed");
                    _offset = 0;
                }
                var n = Math.Min(count, _pending.Length - _offset);
                Array.Copy(_pending, _offset, buffer, offset, n);
                _offset += n;
                return n;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        private BluetoothAdapter() { }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();
        public bool IsEnabled { get; private set; } = true;

        /// <summary>
        /// Enable and Disable switch the radio at once in this stub; on Android they only start the
        /// change, which finishes later and is announced by a state broadcast.
        /// </summary>
        public bool Enable() { IsEnabled = true; return true; }
        public bool Disable() { IsEnabled = false; return true; }

        /// <summary>The paired devices; none while the radio is off, as on Android.</summary>
        public ICollection<BluetoothDevice> BondedDevices =>
            !IsEnabled ? new List<BluetoothDevice>() :
            (System.Environment.GetEnvironmentVariable("ANDROID_BLUETOOTH_DEVICES") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries).Select(d => d.Split('=', 2))
                .Select(p => new BluetoothDevice(p[0].Trim(), p.Length > 1 ? p[1].Trim() : "")).ToList();
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;
        private UUID(Guid value) { _value = value; }
        public static UUID FromString(string uuid) => new UUID(Guid.Parse(uuid));
        public override string ToString() => _value.ToString();
    }
}

namespace Android.Locations
{
    public enum Availability { }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>UTC time of the fix in milliseconds since 1970.</summary>
        public long Time { get; set; }
    }

    public sealed class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        internal static readonly LocationManager Instance = new LocationManager();
        private readonly List<ILocationListener> _listeners = new List<ILocationListener>();

        private LocationManager() { }

        /// <summary>
        /// The enabledOnly flag is not used here: both providers are always returned, unlike
        /// Android, which lists only the providers the device has and, with the flag set, only the
        /// enabled ones.
        /// </summary>
        public IList<string> GetProviders(bool enabledOnly) => new List<string> { GpsProvider, NetworkProvider };
        public Location GetLastKnownLocation(string provider) => Fix(provider);

        /// <summary>The listener gets the current fix (if any) on the main queue.</summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener, Looper looper)
        {
            // In this stub minTimeMs, minDistanceM and looper are not used, and the listener gets
            // at most one fix, on the main queue; Android keeps calling it with new fixes until
            // RemoveUpdates.
            lock (_listeners) if (!_listeners.Contains(listener)) _listeners.Add(listener);
            var fix = Fix(provider);
            if (fix != null)
                MainLoop.Post(() => { bool live; lock (_listeners) live = _listeners.Contains(listener); if (live) listener.OnLocationChanged(fix); });
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_listeners) _listeners.Remove(listener);
        }

        private static Location Fix(string provider)
        {
            var parts = (System.Environment.GetEnvironmentVariable("ANDROID_LOCATION") ?? "").Split(',');
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) ||
                !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)) return null;
            return new Location(provider) { Latitude = lat, Longitude = lon, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        }
    }
}
