// Stand-in machinery (no Android type): the device's activity manager. It keeps the back stack,
// drives activity and fragment lifecycles, resolves intents (the app's activities by class or by
// [IntentFilter]; anything else opens an "external" screen such as a browser, settings, camera,
// barcode reader or Google sign-in), delivers results and permissions (granted unless named in
// ANDROID_DENIED_PERMISSIONS), sends broadcasts to the app's [BroadcastReceiver]s, runs layout
// passes (lists, global-layout listeners) and prints what a person would notice (screen changes,
// toasts, notifications, speech).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;

namespace Android.Runtime
{
    internal static class Device
    {
        private static Application _app;
        private static readonly object OutGate = new object();
        private static bool _layoutPending, _dispatching;
        private static int _chain;
        private static readonly Queue<string> PendingScans = new Queue<string>();

        /// <summary>Activities (and external screens), bottom first.</summary>
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly Dictionary<View, Fragment> FragmentViews = new Dictionary<View, Fragment>();
        public static Assembly AppAssembly { get; set; }
        public static string PackageName { get; set; } = "com.example.app";
        public static string AppLabel { get; set; } = "App";
        public static string VersionName { get; set; } = "1.0";
        public static View Focused { get; set; }
        public static TextWriter Output { get; set; } = Console.Out;

        // Xamarin.Essentials' share sheet (its stand-in calls this through the AppDomain's data) is
        // another app's screen, showing the shared file.
        static Device() => AppDomain.CurrentDomain.SetData("Xamarin.Essentials.Share", (Action<string, string>)((title, file) =>
            StartActivity(App, new Intent("android.intent.action.SEND", Android.Net.Uri.FromFile(new Java.IO.File(file))), -1, null)));

        public static Application App
        {
            get => _app ??= new Application();
            set => _app = value;
        }

        public static string DataDir
        {
            get
            {
                var d = System.Environment.GetEnvironmentVariable("ANDROID_APP_DATA");
                return string.IsNullOrEmpty(d) ? Path.Combine(Path.GetTempPath(), "android-app-data") : d;
            }
        }

        public static string Folder(string sub)
        {
            var path = Path.Combine(DataDir, sub);
            Directory.CreateDirectory(path);
            return path;
        }

        public static Activity Top => Stack.LastOrDefault(a => a.State != ActivityState.Destroyed);

        public static void Out(string line)
        {
            lock (OutGate) { Output.WriteLine(line); Output.Flush(); }
        }

        public static void Debug(string line)
        {
            if (string.Equals(System.Environment.GetEnvironmentVariable("ANDROID_LOG"), "debug", StringComparison.OrdinalIgnoreCase))
                Console.Error.WriteLine("device: " + line);
        }

        public static Java.Lang.Object SystemService(string name)
        {
            switch (name)
            {
                case Context.DownloadService: return DownloadManager.Instance;
                case Context.JobSchedulerService: return Android.App.Job.JobScheduler.Instance;
                case Context.NotificationService: return new NotificationManager();
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case Context.LocationService: return Android.Locations.LocationManager.Instance;
                default: return null;
            }
        }

        public static Activity OwnerActivity(Context context) =>
            context as Activity ?? Top;

        // ---- activities ----

        public static void StartActivity(Context from, Intent intent, int requestCode, Fragment fragment)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            var copy = new Intent(intent);
            MainLoop.Post(() => DoStart(from as Activity, copy, requestCode, fragment));
        }

        public static void Finish(Activity a)
        {
            if (a.IsFinishing) return;
            a.IsFinishing = true;
            MainLoop.Post(() => DoFinish(a));
        }

        private static Type Resolve(Intent intent)
        {
            if (intent.TargetType != null) return intent.TargetType;
            if (AppAssembly == null || intent.Action == null) return null;
            // Only the action and the data scheme are compared here, and only the app's own
            // activities are searched. The intent's categories and MIME type are ignored, unlike
            // Android, which also needs every category of an implicit intent to appear in the
            // filter.
            foreach (var t in AppAssembly.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract))
                foreach (var f in t.GetCustomAttributes<IntentFilterAttribute>())
                    if (f.Actions.Contains(intent.Action) && (f.DataScheme == null || f.DataScheme == intent.Data?.Scheme)
                        && (f.DataScheme != null || intent.Data == null || intent.Action == Intent.ActionMain))
                        return t;
            return null;
        }

        private static void DoStart(Activity caller, Intent intent, int requestCode, Fragment fragment)
        {
            var type = Resolve(intent);
            Activity a;
            if (type == null)
            {
                a = External(intent);
            }
            else
            {
                if (intent.Flags.HasFlag(ActivityFlags.NewTask) && intent.Flags.HasFlag(ActivityFlags.ClearTask))
                {
                    // The task's activities close before the new one starts it afresh.
                    foreach (var old in Stack.AsEnumerable().Reverse().ToList()) Destroy(old, true);
                    caller = null;
                }
                var attr = type.GetCustomAttribute<ActivityAttribute>();
                var singleTop = attr?.LaunchMode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop);
                if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Stack.LastOrDefault(x => x.GetType() == type && !x.IsFinishing) is Activity existing)
                {
                    foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList()) Destroy(above, true);
                    if (singleTop) { NewIntent(existing, intent); Out("screen: " + Describe(existing)); return; }
                    Destroy(existing, true);
                    caller = null;
                }
                else if (singleTop && Top is Activity top && top.GetType() == type && !top.IsFinishing)
                {
                    NewIntent(top, intent);
                    return;
                }
                a = (Activity)Activator.CreateInstance(type);
                a.NoHistory = attr?.NoHistory == true;
            }
            a.Intent = intent;
            a.Caller = caller;
            a.CallerFragment = fragment;
            a.RequestCode = requestCode;

            var previous = Top;
            if (previous != null) Pause(previous);
            Stack.Add(a);
            a.State = ActivityState.Created;
            a.PerformCreate(null);
            a.Fragments?.Sync();
            if (a.IsFinishing)
            {
                Stack.Remove(a);
                Destroy(a, false);
                if (previous != null && previous.State != ActivityState.Destroyed) Resume(previous);
                return;
            }
            Resume(a);
            if (previous != null)
            {
                Stop(previous);
                if (previous.NoHistory || previous.IsFinishing) { Stack.Remove(previous); Destroy(previous, false); }
            }
            Out("screen: " + Describe(a));
            RequestLayout();
            (a as ExternalActivity)?.Opened();
        }

        private static void NewIntent(Activity a, Intent intent)
        {
            Pause(a);
            a.PerformNewIntent(intent);
            Resume(a);
            RequestLayout();
        }

        private static void DoFinish(Activity a)
        {
            if (a.State == ActivityState.Destroyed) return;
            if (a != Top)
            {
                Stack.Remove(a);
                Destroy(a, false);
                return;
            }
            Pause(a);
            Stack.Remove(a);
            var next = Top;
            if (next != null && next.State < ActivityState.Started)
            {
                next.PerformRestart();
                next.State = ActivityState.Started;
                next.PerformStart();
                next.Fragments?.Sync();
            }
            if (a.Caller != null && a.RequestCode >= 0 && a.Caller.State != ActivityState.Destroyed)
            {
                if (a.CallerFragment != null) a.CallerFragment.OnActivityResult(a.RequestCode, (int)a.ResultCode, a.ResultData);
                else a.Caller.PerformActivityResult(a.RequestCode, a.ResultCode, a.ResultData);
            }
            if (next != null && !next.IsFinishing) Resume(next);
            Stop(a);
            Destroy(a, false);
            if (next != null) Out("screen: " + Describe(next));
            else if (Top == null) Out("screen: none (the app has no activity left)");
            RequestLayout();
        }

        private static void Resume(Activity a)
        {
            if (a.State < ActivityState.Started)
            {
                a.State = ActivityState.Started;
                a.PerformStart();
                a.Fragments?.Sync();
            }
            if (a.State == ActivityState.Started && !a.IsFinishing)
            {
                a.State = ActivityState.Resumed;
                a.PerformResume();
                a.Fragments?.Sync();
                if (a.OptionsMenu == null) CreateOptionsMenu(a);
            }
        }

        private static void Pause(Activity a)
        {
            if (a.State != ActivityState.Resumed) return;
            a.State = ActivityState.Started;
            a.Fragments?.Sync();
            a.PerformPause();
        }

        private static void Stop(Activity a)
        {
            Pause(a);
            if (a.State != ActivityState.Started) return;
            a.State = ActivityState.Created;
            a.Fragments?.Sync();
            a.PerformStop();
        }

        private static void Destroy(Activity a, bool remove)
        {
            if (a.State == ActivityState.Destroyed) return;
            a.IsFinishing = true;
            Stop(a);
            if (remove) Stack.Remove(a);
            a.Fragments?.Sync(FragmentState.Initialized);
            a.State = ActivityState.Destroyed;
            foreach (var d in a.Dialogs.ToList()) d.Hide();
            a.PerformDestroy();
        }

        public static void CreateOptionsMenu(Activity a)
        {
            var menu = new Menu();
            if (a.OnCreateOptionsMenu(menu)) a.OptionsMenu = menu;
            else a.OptionsMenu = new Menu();
        }

        public static string Describe(Activity a) => a is ExternalActivity e ? "external: " + e.Description : a.GetType().Name;

        /// <summary>Denied when named in ANDROID_DENIED_PERMISSIONS (comma-separated), else granted.</summary>
        public static Permission PermissionOf(string permission) =>
            (System.Environment.GetEnvironmentVariable("ANDROID_DENIED_PERMISSIONS") ?? "").Split(',').Contains(permission) ? Permission.Denied : Permission.Granted;

        public static void GrantPermissions(Activity activity, Fragment fragment, string[] permissions, int requestCode)
        {
            // No permission dialog appears here, unlike Android: each result comes from
            // PermissionOf at once. The callback is still posted, so it arrives after the request
            // call has returned.
            var results = permissions.Select(PermissionOf).ToArray();
            MainLoop.Post(() =>
            {
                if (fragment != null) fragment.OnRequestPermissionsResult(requestCode, permissions, results);
                else activity?.OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        // ---- external screens ----

        private static Activity External(Intent intent)
        {
            var e = new ExternalActivity { Description = intent.ToString() };
            switch (intent.Action)
            {
                case Provider.MediaStore.ActionImageCapture:
                // No camera opens here, unlike Android. The screen writes a blank PNG to the
                // EXTRA_OUTPUT file, if one was given, and returns Ok at once. Without
                // EXTRA_OUTPUT no thumbnail comes back in the result, where a real camera app
                // would return one.
                case Provider.MediaStore.ActionVideoCapture:
                    e.Description = "camera";
                    e.OnOpen = () =>
                    {
                        if (intent.ExtrasBundle.Get(Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output.Path)));
                            File.WriteAllBytes(output.Path, Android.Graphics.Bitmap.BlankPng);
                        }
                        e.SetResult(Result.Ok, new Intent());
                        e.Finish();
                    };
                    break;
                case Intent.ActionPick:
                    e.Description = "gallery " + intent.Type;
                    e.OnOpen = () => e.SetContentView(Gallery(e, intent.Type));
                    break;
                case "com.realwear.barcodereader.intent.action.SCAN_BARCODE":
                    e.Description = "barcode reader";
                    e.Scanner = text =>
                    {
                        if (text != null) e.SetResult(Result.Ok, new Intent().PutExtra("com.realwear.barcodereader.intent.extra.RESULT", text));
                        e.Finish();
                    };
                    break;
                case SignInStandIn.GoogleSignInAction:
                    e.Description = "Google sign-in as " + SignInStandIn.Account;
                    e.OnOpen = () => Task.Run(async () =>
                    {
                        try
                        {
                            var extra = new Dictionary<string, string> { ["hosted_domain"] = intent.GetStringExtra("hosted_domain") };
                            var (token, account) = await SignInStandIn.IdTokenAsync("Google", intent.GetStringExtra("client_id"), extra, default);
                            MainLoop.Post(() => { e.SetResult(Result.Ok, new Intent().PutExtra("id_token", token).PutExtra("email", account)); e.Finish(); });
                        }
                        catch (Exception ex)
                        {
                            Out("Google sign-in failed: " + ex.Message);
                            MainLoop.Post(e.Finish);
                        }
                    });
                    break;
            }
            return e;
        }

        /// <summary>The device's pictures and videos (FOLDER/external/DCIM) of the picked type, a button each: a tap picks it.</summary>
        private static View Gallery(ExternalActivity e, string type)
        {
            var list = new Android.Widget.LinearLayout(e);
            var folder = Path.Combine(Folder("external"), "DCIM");
            var kind = type?.Split('/')[0];
            foreach (var file in Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
            {
                var ext = Path.GetExtension(file).ToLowerInvariant();
                var fileKind = ext == ".mp4" || ext == ".mov" || ext == ".3gp" ? "video" : ext == ".jpg" || ext == ".jpeg" || ext == ".png" ? "image" : null;
                if (fileKind == null || (kind != null && kind != "*" && kind != fileKind)) continue;
                var button = new Android.Widget.Button(e) { Text = Path.GetFileName(file) };
                button.Click += (s, a) => { e.SetResult(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(file)))); e.Finish(); };
                list.AddView(button);
            }
            return list;
        }

        /// <summary>The camera/scanner screen of a barcode library: `scan TEXT` answers, `back` cancels (null).</summary>
        public static void OpenScanner(string description, Action<string> onText)
        {
            MainLoop.Post(() =>
            {
                var e = new ExternalActivity { Description = description, Intent = new Intent("scan") };
                e.Scanner = text => { e.Finish(); onText(text); };
                var previous = Top;
                if (previous != null) Pause(previous);
                Stack.Add(e);
                e.State = ActivityState.Resumed;
                Out("screen: " + Describe(e));
                e.Opened();
            });
        }

        /// <summary>A scanned code: to the open scanner screen, else a connected Bluetooth scanner, else kept for the next one.</summary>
        public static void Scan(string text)
        {
            if (Top is ExternalActivity e && e.Scanner != null && !e.IsFinishing) e.Scanner(text);
            else if (!Android.Bluetooth.BluetoothSocket.Receive(text)) PendingScans.Enqueue(text);
        }

        internal sealed class ExternalActivity : Activity
        {
            public string Description;
            public Action OnOpen;
            public Action<string> Scanner;

            public void Opened()
            {
                OnOpen?.Invoke();
                if (Scanner != null && PendingScans.Count > 0) Scanner(PendingScans.Dequeue());
            }

            public override void OnBackPressed()
            {
                if (Scanner != null) { Scanner(null); return; }
                base.OnBackPressed();
            }
        }

        // ---- broadcasts and notifications ----

        /// <summary>RealWear's WearHF: the voice help ("Show Help") a screen last broadcast, and that screen.</summary>
        public static (Activity Screen, IList<string> Commands) Help;

        public static void SendBroadcast(Intent intent)
        {
            Debug("broadcast " + intent.Action);
            if (intent.Action == "com.realwear.wearhf.intent.action.UPDATE_HELP_COMMANDS")
                Help = (Top, intent.ExtrasBundle.Get("com.realwear.wearhf.intent.extra.HELP_COMMANDS") as IList<string>);
            if (AppAssembly == null) return;
            // Only receivers declared in the app's assembly whose filter names the action get the
            // broadcast, each on a new instance posted to the main loop. The intent's categories
            // and data are not compared here, unlike Android's filter matching.
            foreach (var t in AppAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
                if (t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                {
                    var type = t;
                    MainLoop.Post(() => ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(App, intent));
                }
        }

        /// <summary>
        /// The id is ignored and nothing is kept. A second notification with the same id prints
        /// another line rather than replacing the first, as Android would.
        /// </summary>
        public static void Notify(int id, Notification n) => Out($"notification: {n.Title}: {n.Text}");

        // ---- layout ----

        /// <summary>Queues one layout pass: lists bind their items, then global-layout listeners run.</summary>
        public static void RequestLayout()
        {
            _chain = _dispatching ? _chain + 1 : 0;
            if (_layoutPending) return;
            _layoutPending = true;
            MainLoop.Post(LayoutPass);
        }

        /// <summary>A person's action: global-layout listeners may run again.</summary>
        public static void UserInput() => _chain = 0;

        public static void LayoutPass()
        {
            _layoutPending = false;
            foreach (var a in Stack.ToList())
            {
                if (a.State == ActivityState.Destroyed) continue;
                LayoutLists(a.Content);
                foreach (var d in a.Dialogs.ToList()) LayoutLists(d.Window);
            }
            // Listeners that keep changing the layout they are told about stop after 10 rounds.
            if (_chain > 10) return;
            _dispatching = true;
            try { Top?.TreeObserver.DispatchGlobalLayout(); }
            finally { _dispatching = false; }
        }

        private static void LayoutLists(View v)
        {
            if (v is AndroidX.RecyclerView.Widget.RecyclerView rv) rv.LayoutItems();
            if (v is ViewGroup g) foreach (var c in g.Children.ToList()) LayoutLists(c);
        }
    }
}
