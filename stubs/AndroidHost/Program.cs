// Stand-in for the Android device: a console program that loads an app assembly built against the
// Android stand-in (stubs/Android), creates its [Application] class, calls OnCreate, starts its
// [Activity(MainLauncher = true)], then takes a person's actions from standard input, one a line,
// and prints the screen. It holds no app logic. See README.md beside this file.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace AndroidHost
{
    public static class Program
    {
        private const string Usage =
            "usage: AndroidHost --app PATH/App.dll --data FOLDER [--intent-data URI] [--package NAME] [--settle MS]";

        public static int Main(string[] args)
        {
            string appPath = null, data = null, intentData = null, package = null;
            var settle = 500;
            for (var i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value for " + args[i]);
                switch (args[i])
                {
                    case "--app": appPath = Next(); break;
                    case "--data": data = Next(); break;
                    case "--intent-data": intentData = Next(); break;
                    case "--package": package = Next(); break;
                    case "--settle": settle = int.Parse(Next()); break;
                    case "-h": case "--help": Console.WriteLine(Usage); return 0;
                    default: Console.Error.WriteLine("unknown argument " + args[i] + "\n" + Usage); return 2;
                }
            }
            if (appPath == null || data == null) { Console.Error.WriteLine(Usage); return 2; }
            appPath = Path.GetFullPath(appPath);
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("ANDROID_APP_DATA", data);

            MainLoop.Attach();
            var app = LoadApp(appPath);
            Device.AppAssembly = app;
            // Android reads the package name from the app's manifest; here it is the --package
            // value, or else the assembly name in lower case.
            Device.PackageName = package ?? app.GetName().Name.ToLowerInvariant();
            // Android takes the version name from the manifest too; here it is the assembly's
            // informational version, or else its version number, or else 1.0.
            Device.VersionName = app.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                                 ?? app.GetName().Version?.ToString() ?? "1.0";

            var commands = new Commands(settle);
            MainLoop.Post(() => Start(app, intentData));
            var reader = new Thread(commands.ReadInput) { IsBackground = true, Name = "stdin" };
            reader.Start();
            while (!commands.Quit) MainLoop.RunOne(100);
            Console.Out.Flush();
            return 0;
        }

        /// <summary>Loads the app; its dependencies come from its folder (its .deps.json when present).</summary>
        private static Assembly LoadApp(string appPath)
        {
            var dir = Path.GetDirectoryName(appPath);
            var resolver = new AssemblyDependencyResolver(appPath);
            AssemblyLoadContext.Default.Resolving += (ctx, name) =>
            {
                var path = resolver.ResolveAssemblyToPath(name);
                if (path == null)
                {
                    var local = Path.Combine(dir, name.Name + ".dll");
                    if (File.Exists(local)) path = local;
                }
                return path == null ? null : ctx.LoadFromAssemblyPath(path);
            };
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (asm, name) =>
            {
                var path = resolver.ResolveUnmanagedDllToPath(name);
                if (path == null)
                {
                    var file = name.StartsWith("lib") || name.EndsWith(".so") ? name : "lib" + name + ".so";
                    path = new[] { Path.Combine(dir, file), Path.Combine(dir, "runtimes", RuntimeInformation.RuntimeIdentifier, "native", file), Path.Combine(dir, "runtimes", "linux-x64", "native", file) }
                        .FirstOrDefault(File.Exists);
                }
                return path == null ? IntPtr.Zero : NativeLibrary.Load(path);
            };
            var app = AssemblyLoadContext.Default.LoadFromAssemblyPath(appPath);
            LoadAndroidLibraries(dir, app);
            return app;
        }

        /// <summary>
        /// Loads the app folder's other assemblies built against the stand-in (controls libraries ...):
        /// their Resource classes, layouts and view classes must be known before a layout names them,
        /// and an app that uses only their Resource constants never loads them itself.
        /// </summary>
        private static void LoadAndroidLibraries(string dir, Assembly app)
        {
            foreach (var file in Directory.GetFiles(dir, "*.dll"))
            {
                try
                {
                    string name;
                    bool usesAndroid;
                    using (var pe = new PEReader(File.OpenRead(file)))
                    {
                        if (!pe.HasMetadata) continue;
                        var md = pe.GetMetadataReader();
                        if (!md.IsAssembly) continue;
                        name = md.GetString(md.GetAssemblyDefinition().Name);
                        usesAndroid = md.AssemblyReferences.Any(r => md.GetString(md.GetAssemblyReference(r).Name) == "Mono.Android");
                    }
                    if (usesAndroid && name != app.GetName().Name && !AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name))
                        AssemblyLoadContext.Default.LoadFromAssemblyName(new AssemblyName(name));
                }
                catch (Exception e) when (e is BadImageFormatException || e is IOException)
                {
                }
            }
        }

        private static void Start(Assembly app, string intentData)
        {
            var types = app.GetTypes();
            var appType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null && typeof(Application).IsAssignableFrom(t));
            var application = appType == null ? new Application() : Create(appType);
            Device.App = application;
            var label = appType?.GetCustomAttribute<ApplicationAttribute>()?.Label
                        ?? types.Select(t => t.GetCustomAttribute<ActivityAttribute>()).FirstOrDefault(a => a?.MainLauncher == true)?.Label;
            var resolved = ResTable.Resolve(label);
            Device.AppLabel = resolved == null || resolved.StartsWith("@") ? app.GetName().Name : resolved;
            try { application.OnCreate(); }
            catch (Exception e) { MainLoop.Crash(e); }

            var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true && typeof(Activity).IsAssignableFrom(t));
            if (launcher == null) { Device.Out("error: the app has no [Activity(MainLauncher = true)]"); return; }
            var intent = intentData == null ? LauncherIntent(launcher) : ViewIntent(types, launcher, intentData);
            Device.StartActivity(application, intent, -1, null);
        }

        private static Application Create(Type appType)
        {
            var ctor = appType.GetConstructor(new[] { typeof(IntPtr), typeof(JniHandleOwnership) });
            return ctor != null
                ? (Application)ctor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer })
                : (Application)Activator.CreateInstance(appType);
        }

        private static Intent LauncherIntent(Type launcher)
        {
            // Android's launcher also gives this intent the LAUNCHER category; here only the MAIN
            // action and the target type are set.
            return new Intent(Intent.ActionMain) { TargetType = launcher };
        }

        /// <summary>A link opened from outside: to the activity whose [IntentFilter] has its scheme, else the launcher.</summary>
        internal static Intent ViewIntent(Type[] types, Type fallback, string uri)
        {
            var data = Android.Net.Uri.Parse(uri);
            // Android also matches a filter on its categories, host, path and data type. Here an
            // activity is chosen on the VIEW action and the scheme alone, and the first such type
            // wins. When nothing matches, the intent goes to the launcher rather than failing to
            // resolve.
            var target = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Intent.ActionView) && f.DataScheme == data.Scheme));
            return new Intent(Intent.ActionView, data) { TargetType = target ?? fallback };
        }
    }
}
