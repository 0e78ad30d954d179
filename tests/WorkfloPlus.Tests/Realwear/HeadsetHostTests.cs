// The headset app started in the device host (stubs/AndroidHost) against the server stand-in, as
// ./start.sh realwear does: the sign-in screen shows a device code that the server can approve.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Realwear
{
    public class HeadsetHostTests
    {
        [Fact]
        public void The_app_starts_in_the_host_and_signs_in_shows_a_device_code_the_server_approves()
        {
            using var folder = new TempFolder();
            // Binding port 0 lets the system choose a free loopback port, which is read and then
            // released for the server to use.
            var port = FreePort();
            var baseUrl = $"http://127.0.0.1:{port}/";
            // The app's config names port 5080; the sign-in screen's server address override points it at this run's server.
            Directory.CreateDirectory(folder.File("data"));
            File.WriteAllText(folder.File("data/preferences.json"), $"{{\"ServerUrlOverride\":\"{baseUrl}\"}}");
            // --reset starts the server with empty state in the folder's state directory. The
            // finally block kills the process.
            using var server = Run(Built("stubs/Server", "Server.dll"), $"--port {port} --state \"{folder.File("state")}\" --reset");
            // Host output lines arrive on another thread, so every read and write of this list
            // takes a lock on it.
            var output = new List<string>();
            Process host = null;
            try
            {
                using var http = new HttpClient();
                // Polls the OpenID discovery document until it answers with success. Failed
                // requests while the server is not yet listening count as not ready.
                WaitFor(() => { try { return http.GetAsync(baseUrl + ".well-known/openid-configuration").Result.IsSuccessStatusCode; } catch (Exception) { return false; } });
                host = Run(Built("stubs/AndroidHost", "AndroidHost.dll"),
                    $"--app \"{Built("WorkfloPlus.Realwear", "WorkfloPlus.Realwear.dll")}\" --data \"{folder.File("data")}\"", output);

                // The newline sends two commands in one write: wait for the sign-in button, then
                // tap it.
                host.StandardInput.WriteLine("wait 30 ButtonSignIn\ntap ButtonSignIn");
                Match code = null;
                // Asks for a screen print, gives it 300 ms to arrive, then looks for a code of two
                // groups of four capital letters or digits. WaitFor's 30-second limit bounds the
                // loop.
                WaitFor(() =>
                {
                    host.StandardInput.WriteLine("show");
                    Thread.Sleep(300);
                    lock (output) code = Regex.Match(string.Join("\n", output), "LabelDeviceCode TextView \"([A-Z0-9]{4}-[A-Z0-9]{4})\"");
                    return code.Success;
                });

                lock (output)
                {
                    // Against a list, Assert.Contains needs a line exactly equal to the text.
                    Assert.Contains("screen: LoginActivity", output);
                    Assert.Contains(output, l => l.Contains($"LabelSignInUrl TextView \"127.0.0.1:{port}/device\""));
                }

                // Approves the code the way the device page would, by posting the code and alice's
                // credentials as form fields.
                var approval = http.PostAsync(baseUrl + "device", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["code"] = code.Groups[1].Value, ["username"] = "alice", ["password"] = "alice-pw"
                })).Result;
                Assert.Equal(HttpStatusCode.OK, approval.StatusCode);
            }
            finally
            {
                // host is still null if the server never became ready. quit asks the host to
                // close, and it is killed if it has not exited after 10 s.
                if (host != null)
                {
                    host.StandardInput.WriteLine("quit");
                    if (!host.WaitForExit(10000))
                        host.Kill();
                    host.Dispose();
                }

                server.Kill();
                server.WaitForExit(10000);
            }
        }

        /// <summary>A project's build output beside this test's (same configuration).</summary>
        private static string Built(string project, string file)
        {
            var testOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = testOutput;
            while (!File.Exists(Path.Combine(root.FullName, "WorkfloPlus.sln")))
                root = root.Parent;
            return Path.Combine(root.FullName, project, "bin", testOutput.Parent.Name, testOutput.Name, file);
        }

        private static Process Run(string dll, string arguments, List<string> output = null)
        {
            // The dll is run through dotnet with all three streams redirected.
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            var process = Process.Start(info);
            // Lines are kept only when a list is given, otherwise they are read and dropped.
            process.OutputDataReceived += (s, e) => { if (e.Data != null && output != null) lock (output) output.Add(e.Data); };
            // Standard error is read and thrown away so the child never blocks on a full error
            // pipe.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Checks every 200 ms and fails the test once 30 seconds have passed without the
            // condition holding.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(200);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
