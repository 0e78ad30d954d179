// Stand-in for Android.OS, Android.Net, Android.Util, Android.Provider, Android.Database,
// Android.Manifest and Android.Resource (Mono.Android): bundles, build info, storage folders under
// the app data folder, the main-thread Handler, URIs, logging (to standard error), an in-memory cursor.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.OS
{
    public abstract class BaseBundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal void Put(string key, object value) => _values[key] = value;
        internal object Get(string key) => key != null && _values.TryGetValue(key, out var v) ? v : null;
        internal void PutAll(BaseBundle other) { foreach (var kv in other._values) _values[kv.Key] = kv.Value; }

        public int Size() => _values.Count;

        public void PutString(string key, string value) => Put(key, value);
        public string GetString(string key) => Get(key) as string;
        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
    }

    public sealed class Bundle : BaseBundle
    {
        public Bundle() { }
    }

    public sealed class PersistableBundle : BaseBundle
    {
        public PersistableBundle() { }
    }

    public enum BuildVersionCodes { N = 24, O = 26, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// SdkInt is fixed at R (API 30) in this stub, so every version check sees API 30; on
            /// Android it is the running device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.Folder("external"));
        /// <summary>
        /// These answers are fixed in this stub; on Android they depend on the storage the path
        /// lives on.
        /// </summary>
        public static bool InvokeIsExternalStorageEmulated(Java.IO.File path) => true;
        public static bool InvokeIsExternalStorageRemovable(Java.IO.File path) => false;
    }

    public sealed class StrictMode : Java.Lang.Object
    {
        /// <summary>
        /// SetVmPolicy does nothing in this stub, so no StrictMode checks run.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }

    /// <summary>Killing the app's own process ends the host (the device shows no app any more).</summary>
    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid != MyPid()) return;
            Device.Out("process: killed");
            System.Environment.Exit(0);
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Every handler posts to the one main-thread queue.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { }
        public bool Post(Action action) { MainLoop.Post(action); return true; }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;
        private Uri(string text) { _text = text; }

        public static Uri Parse(string text) => new Uri(text);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        /// <summary>
        /// FromParts joins the parts as given, while Android's Uri.fromParts encodes the
        /// scheme-specific part and the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));

        private System.Uri Parsed => System.Uri.TryCreate(_text, UriKind.Absolute, out var u) ? u : null;
        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;
        /// <summary>The decoded path; for a file: URI the file's path.</summary>
        public string Path => Parsed is System.Uri u ? (u.IsFile ? u.LocalPath : System.Uri.UnescapeDataString(u.AbsolutePath)) : _text;
        /// <summary>The decoded last segment of the path, or null when the path has none.</summary>
        public string LastPathSegment => Path?.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        public override string ToString() => _text;
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Density is fixed at 1 (160 dpi) here; on Android it follows the screen.
        /// </summary>
        public float Density => 1f;
    }

    public interface IAttributeSet
    {
    }

    public enum LogPriority { Debug = 3, Info = 4, Warn = 5, Error = 6 }

    public static class Log
    {
        /// <summary>Info and above go to standard error; set ANDROID_LOG=debug for everything.</summary>
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            var all = string.Equals(System.Environment.GetEnvironmentVariable("ANDROID_LOG"), "debug", StringComparison.OrdinalIgnoreCase);
            if (all || priority >= LogPriority.Info) Console.Error.WriteLine($"{priority.ToString()[0]}/{tag}: {msg}");
            // This stub always returns 0, while Android's Log.println returns the number of bytes
            // written.
            return 0;
        }
    }

    public static class Patterns
    {
        public static Java.Util.Regex.Pattern WebUrl { get; } = new Java.Util.Regex.Pattern(
            @"((https?|ftp)://)?([A-Za-z0-9-]+\.)+[A-Za-z]{2,}(:\d+)?(/[^\s]*)?|((https?)://)(localhost|\d{1,3}(\.\d{1,3}){3})(:\d+)?(/[^\s]*)?");
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";
        public const string ExtraVideoQuality = "android.intent.extra.videoQuality";

        public static class MediaColumns
        {
            public const string Data = "_data";
        }
    }

    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public enum ThumbnailKind { MiniKind = 1 }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool IsAfterLast { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        long GetLong(int columnIndex);
        int GetInt(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }

    internal sealed class ListCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly IList<object[]> _rows;
        private int _position = -1;

        public ListCursor(string[] columns, IList<object[]> rows) { _columns = columns; _rows = rows; }

        public int Count => _rows.Count;
        public bool IsAfterLast => _position >= _rows.Count;
        public bool MoveToFirst() { _position = 0; return _rows.Count > 0; }
        public bool MoveToNext() { _position++; return _position < _rows.Count; }
        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
        public int GetColumnIndexOrThrow(string columnName) =>
            GetColumnIndex(columnName) is int i && i >= 0 ? i : throw new ArgumentException("No column " + columnName);
        private object Value(int i) => i >= 0 && _position >= 0 && _position < _rows.Count ? _rows[_position][i] : null;
        public long GetLong(int columnIndex) => Convert.ToInt64(Value(columnIndex) ?? 0L);
        public int GetInt(int columnIndex) => Convert.ToInt32(Value(columnIndex) ?? 0);
        public string GetString(int columnIndex) => Value(columnIndex)?.ToString();
        public void Close() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string BindJobService = "android.permission.BIND_JOB_SERVICE";
        }
    }

    /// <summary>android.R: the platform's own resource ids (real values).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332;
        }

        public sealed class Color
        {
            public const int HoloOrangeLight = 17170456;
        }
    }
}
