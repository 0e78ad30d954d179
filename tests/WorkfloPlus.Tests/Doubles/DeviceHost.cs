using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>
    /// An app run as a person runs it: the device host (stubs/AndroidHost) starts the built app over an
    /// app data folder and takes the person's actions, one a line; the result is what it printed.
    /// </summary>
    public static class DeviceHost
    {
        public const string Phone = "WorkfloPlus.Droid";
        public const string Headset = "WorkfloPlus.Realwear";

        /// <param name="environment">The device's settings the host reads from its environment (ANDROID_BLUETOOTH_DEVICES ...).</param>
        /// <param name="serverUrl">The server stand-in the app talks to: kept as the app's own server URL
        /// override (what a person sets by tapping the logo five times), so a test's server on any port works.</param>
        public static string Run(string app, string data, string script, string serverUrl = null, string intentData = null, int timeoutSeconds = 120,
            IDictionary<string, string> environment = null)
        {
            if (serverUrl != null)
            {
                SetPreference(data, "ServerUrlOverride", serverUrl);
            }

            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var args = new List<string> { Repo.Built(Path.Combine("stubs", "AndroidHost"), "AndroidHost.dll"), "--app", Repo.Built(app, app + ".dll"), "--data", data };
            if (intentData != null)
            {
                args.AddRange(new[] { "--intent-data", intentData });
            }

            args.ForEach(start.ArgumentList.Add);
            if (serverUrl != null)
            {
                start.Environment["WORKFLOPLUS_SERVER"] = serverUrl;
            }

            foreach (var variable in environment ?? new Dictionary<string, string>())
            {
                start.Environment[variable.Key] = variable.Value;
            }

            using var host = Process.Start(start);
            host.ErrorDataReceived += (s, e) => { };
            host.BeginErrorReadLine();
            host.StandardInput.Write(script.Trim() + "\nquit\n");
            host.StandardInput.Close();
            var screen = host.StandardOutput.ReadToEndAsync();
            if (!host.WaitForExit(timeoutSeconds * 1000))
            {
                host.Kill(true);
                throw new TimeoutException("The host did not finish:\n" + screen.Result);
            }

            return screen.Result;
        }

        /// <summary>A value in the device's preferences (the Xamarin.Essentials stand-in's file in the app data folder).</summary>
        public static void SetPreference(string data, string key, string value)
        {
            var file = Path.Combine(data, "preferences.json");
            var values = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                : new Dictionary<string, string>();
            values[key] = value;
            Directory.CreateDirectory(data);
            File.WriteAllText(file, JsonConvert.SerializeObject(values));
        }
    }
}
