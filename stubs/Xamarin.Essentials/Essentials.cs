// Stand-in for Xamarin.Essentials (Preferences, SecureStorage, DeviceInfo, Connectivity,
// ExperimentalFeatures, Share): the served package throws off-device. Preferences and secure values are kept
// as JSON files under the app data folder, which the host names in the ANDROID_APP_DATA variable
// (a temporary folder when it is unset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    internal class FileBackedStore
    {
        private readonly string _fileName;
        private readonly object _lock = new object();

        public FileBackedStore(string fileName)
        {
            _fileName = fileName;
        }

        private string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("ANDROID_APP_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetTempPath(), "workfloplus-app-data");
                }
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, _fileName);
            }
        }

        private Dictionary<string, string> Load()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public T Use<T>(Func<Dictionary<string, string>, T> action, bool save)
        {
            lock (_lock)
            {
                var values = Load();
                var result = action(values);
                if (save)
                {
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                }
                return result;
            }
        }
    }

    public static class Preferences
    {
        private static readonly FileBackedStore Store = new FileBackedStore("preferences.json");

        public static bool ContainsKey(string key) => Store.Use(v => v.ContainsKey(key), false);

        public static string Get(string key, string defaultValue) =>
            Store.Use(v => v.TryGetValue(key, out var value) ? value : defaultValue, false);

        public static void Set(string key, string value) => Store.Use(v => v[key] = value, true);

        public static void Remove(string key) => Store.Use(v => v.Remove(key), true);
    }

    /// <summary>
    /// Values here sit unencrypted in a plain JSON file, unlike the real SecureStorage, which
    /// encrypts them with the platform keystore.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly FileBackedStore Store = new FileBackedStore("secure-storage.json");

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(Store.Use(v => v.TryGetValue(key, out var value) ? value : null, false));

        public static Task SetAsync(string key, string value)
        {
            Store.Use(v => v[key] = value, true);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Use(v => v.Remove(key), true);

        public static void RemoveAll() => Store.Use(v => { v.Clear(); return 0; }, true);
    }

    public enum DevicePlatform
    {
        Unknown,
        Android,
        iOS
    }

    public static class DeviceInfo
    {
        // The stand-in device is an Android 10 phone unless the host names another maker.
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version => new Version(10, 0);

        public static string Manufacturer => Environment.GetEnvironmentVariable("ANDROID_MANUFACTURER") ?? "Generic";
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet in this stub, whereas the real property reports the device's current
        /// network state.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class ExperimentalFeatures
    {
        /// <summary>
        /// Does nothing in this stub. The real method records the named features as enabled, and
        /// the library's experimental APIs throw unless their feature was enabled.
        /// </summary>
        public static void Enable(params string[] featureNames)
        {
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        // The device's share sheet: opened by the Android stand-in (the "Xamarin.Essentials.Share" it puts
        // in the AppDomain's data); elsewhere the shared file is named on standard error.
        public static Task RequestAsync(ShareFileRequest request)
        {
            if (AppDomain.CurrentDomain.GetData("Xamarin.Essentials.Share") is Action<string, string> open)
                open(request.Title, request.File?.FullPath);
            else
                Console.Error.WriteLine($"[share] {request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }
}
