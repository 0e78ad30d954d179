using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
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

        /// <param name="serverUrl">The server stand-in the app talks to: kept as the app's own server URL
        /// override (what a person sets by tapping the logo five times), so a test's server on any port works.</param>
        /// <param name="environment">More device settings (the stand-ins' environment variables, e.g. ANDROID_DENIED_PERMISSIONS).</param>
        public static string Run(string app, string data, string script, string serverUrl = null, string intentData = null, int timeoutSeconds = 120,
            IDictionary<string, string> environment = null)
        {
            using var host = Start(app, data, serverUrl, intentData, environment);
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

        /// <summary>
        /// As Run, in parts: each part's actions run to their end, then its Then is done (the server
        /// stopped or started, say) before the next part's actions; the result is all that was printed.
        /// environment: variables for the host (e.g. ANDROID_BLUETOOTH_DEVICES), or null.
        /// </summary>
        public static string RunInParts(string app, string data, string serverUrl, IDictionary<string, string> environment, params (string Script, Action Then)[] parts) =>
            RunInParts(app, data, serverUrl, environment, null, parts);

        /// <summary>
        /// As RunInParts; the last part's actions are done again, a second apart and for at most a
        /// minute, until what they printed meets lastPartShows (a person looking until it shows).
        /// </summary>
        public static string RunInParts(string app, string data, string serverUrl, IDictionary<string, string> environment, Func<string, bool> lastPartShows,
            params (string Script, Action Then)[] parts)
        {
            using var host = Start(app, data, serverUrl, null, environment);
            using var deadline = new System.Threading.Timer(_ => host.Kill(true), null, 300000, System.Threading.Timeout.Infinite);
            var screen = new StringBuilder();
            for (var part = 0; part < parts.Length; part++)
            {
                var (script, then) = parts[part];
                for (var watch = Stopwatch.StartNew(); ; System.Threading.Thread.Sleep(1000))
                {
                    // The echo of the closing "wait 0" tells that the part's actions are done.
                    var printed = new StringBuilder();
                    host.StandardInput.Write(script.Trim() + "\nwait 0\n");
                    host.StandardInput.Flush();
                    for (var line = ""; line != "> wait 0"; printed.AppendLine(line))
                    {
                        line = host.StandardOutput.ReadLine() ?? throw new TimeoutException("The host ended early:\n" + screen + printed);
                    }

                    screen.Append(printed);
                    if (lastPartShows == null || part < parts.Length - 1 || lastPartShows(printed.ToString()) || watch.Elapsed > TimeSpan.FromMinutes(1))
                        break;
                }

                then?.Invoke();
            }

            host.StandardInput.Write("quit\n");
            host.StandardInput.Close();
            screen.Append(host.StandardOutput.ReadToEnd());
            host.WaitForExit();
            return screen.ToString();
        }

        private static Process Start(string app, string data, string serverUrl, string intentData, IDictionary<string, string> environment)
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

            var host = Process.Start(start);
            host.ErrorDataReceived += (s, e) => { };
            host.BeginErrorReadLine();
            return host;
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
