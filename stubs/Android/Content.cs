// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android): contexts,
// intents, broadcast receivers, package info and resources. Activities are started through the
// stand-in's back stack (Platform/Device.cs); permissions are granted unless named in
// ANDROID_DENIED_PERMISSIONS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    /// <summary>
    /// Context members hand out shared singletons for resources, package data and the content
    /// resolver, build file paths under the Device folders, and pass activity starts, broadcasts
    /// and system-service lookups to Device. Intent keeps its extras in a Bundle, and its typed
    /// getters fall back to the given default when a value is missing or of another type.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string DownloadService = "download";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";
        public const string JobSchedulerService = "jobscheduler";
        public const string LocationService = "location";

        public virtual Resources Resources => Resources.Instance;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Device.PackageName;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual ApplicationInfo ApplicationInfo => ApplicationInfo.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Java.IO.File FilesDir => new Java.IO.File(Device.Folder("files"));
        public virtual Java.IO.File GetDatabasePath(string name) => new Java.IO.File(System.IO.Path.Combine(Device.Folder("databases"), name));

        public virtual Java.IO.File[] GetExternalFilesDirs(string type) =>
            new[] { new Java.IO.File(Device.Folder(Path.Combine("external", "Android", "data", Device.PackageName, "files", type ?? ""))) };

        /// <summary>
        /// Only a default colour is kept, so every view state gives the same colour, unlike
        /// Android, where a colour state list can map view states to different colours.
        /// </summary>
        public ColorStateList GetColorStateList(int id) => new ColorStateList(ResTable.ColorArgb(id));

        public virtual Java.Lang.Object GetSystemService(string name) => Device.SystemService(name);

        public virtual void StartActivity(Intent intent) => Device.StartActivity(this, intent, -1, null);

        public virtual void SendBroadcast(Intent intent) => Device.SendBroadcast(intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
    }

    public class ComponentName : Java.Lang.Object
    {
        internal readonly Type Type;

        /// <summary>
        /// The context argument is ignored and only the class's type and name are kept, whereas
        /// Android also records the context's package name.
        /// </summary>
        public ComponentName(Context context, Java.Lang.Class cls) { Type = cls.Type; ClassName = cls.Name; }
        internal ComponentName(string className) { ClassName = className; }

        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x4000000,
        NewDocument = 0x80000,
        ClearTask = 0x8000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        internal Type TargetType;
        internal Bundle ExtrasBundle = new Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { TargetType = type; }
        public Intent(Intent other)
        {
            TargetType = other.TargetType; Action = other.Action; Data = other.Data; Type = other.Type; Flags = other.Flags;
            ExtrasBundle.PutAll(other.ExtrasBundle);
        }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras => ExtrasBundle.Size() == 0 ? null : ExtrasBundle;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value) { ExtrasBundle.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { ExtrasBundle.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { ExtrasBundle.Put(name, value); return this; }
        public Intent PutExtra(string name, long value) { ExtrasBundle.Put(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { ExtrasBundle.Put(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { ExtrasBundle.Put(name, value); return this; }
        public Intent PutExtras(Bundle extras) { if (extras != null) ExtrasBundle.PutAll(extras); return this; }
        public Intent PutStringArrayListExtra(string name, IList<string> value) { ExtrasBundle.Put(name, value?.ToList()); return this; }

        public string GetStringExtra(string name) => ExtrasBundle.Get(name) as string;
        public string[] GetStringArrayExtra(string name) => ExtrasBundle.Get(name) as string[];
        public bool GetBooleanExtra(string name, bool defaultValue) => ExtrasBundle.Get(name) is bool b ? b : defaultValue;
        public int GetIntExtra(string name, int defaultValue) => ExtrasBundle.Get(name) is int i ? i : defaultValue;
        /// <summary>
        /// An int extra is widened here, whereas Android returns the default when the stored value
        /// is not a long.
        /// </summary>
        public long GetLongExtra(string name, long defaultValue) => ExtrasBundle.Get(name) switch { long l => l, int i => i, _ => defaultValue };

        /// <summary>Every intent resolves: the stand-in device has an app for everything.</summary>
        public ComponentName ResolveActivity(PackageManager pm) => new ComponentName(TargetType?.FullName ?? Action ?? "external");

        public override string ToString() =>
            TargetType != null ? TargetType.Name : $"{Action}{(Data != null ? " " + Data : "")}{(Type != null ? " type=" + Type : "")}";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        /// <summary>Opens the file behind a file: or content: URI.</summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);

        /// <summary>The media store knows a file: URI's file (its path as the data column); anything else finds nothing.</summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            projection = projection ?? new string[0];
            var rows = new List<object[]>();
            if (uri?.Scheme == "file" && File.Exists(uri.Path))
                rows.Add(projection.Select(c => c == Android.Provider.MediaStore.MediaColumns.Data ? (object)uri.Path : null).ToArray());
            return new Android.Database.ListCursor(projection, rows);
        }
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal static readonly ApplicationInfo Instance = new ApplicationInfo();
        public string PackageName => Device.PackageName;
        public string LoadLabel(PackageManager pm) => Device.AppLabel;
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName => Device.VersionName;
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        /// <summary>
        /// The flags argument is ignored, and the returned info carries the app's own version name
        /// whatever package was asked for, unlike Android, which describes the named package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => IsInstalled(packageName) ? new PackageInfo() : throw new NameNotFoundException();
        /// <summary>An installed app's launch intent opens an external screen; other packages have none (null).</summary>
        public Intent GetLaunchIntentForPackage(string packageName) =>
            IsInstalled(packageName) ? new Intent(Intent.ActionMain, Android.Net.Uri.Parse("package:" + packageName)) : null;

        /// <summary>Installed: the app itself and the packages named in ANDROID_INSTALLED_PACKAGES (comma-separated).</summary>
        private static bool IsInstalled(string packageName) => packageName == Device.PackageName
            || (System.Environment.GetEnvironmentVariable("ANDROID_INSTALLED_PACKAGES") ?? "").Split(',').Contains(packageName);

        public class NameNotFoundException : Exception { }
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum ScreenLayout { SizeMask = 0x0f, SizeNormal = 2, SizeLarge = 3, LongYes = 0x20 }

    /// <summary>A phone: normal screen size, long, portrait.</summary>
    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 1, unlike Android, where it follows the user's font size setting.
        /// </summary>
        public float FontScale => 1f;
        public ScreenLayout ScreenLayout => ScreenLayout.SizeNormal | ScreenLayout.LongYes;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int argb) { DefaultColor = argb; }
        public int DefaultColor { get; }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        /// <summary>A string resource; a colour id gives its colour as #AARRGGBB.</summary>
        public string GetString(int id)
        {
            if (ResTable.Name("string", id) is string s) return ResTable.Resolve("@string/" + s);
            if (ResTable.Name("color", id) != null) return ResTable.ColorString(id);
            throw new NotFoundException($"No string resource has the value {id}");
        }

        public Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(ResTable.ColorArgb(id));
        public float GetDimension(int id) => ResTable.Dimension(id);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Resources.Theme theme) => Android.Graphics.Drawables.Drawable.Of(id);

        public class Theme : Java.Lang.Object { }
    }
}
