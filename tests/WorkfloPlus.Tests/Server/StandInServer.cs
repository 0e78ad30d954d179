using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using WorkfloPlus.Tests.Doubles;

namespace WorkfloPlus.Tests.Server
{
    /// <summary>
    /// The built server stand-in (stubs/Server, built before the tests by the project reference)
    /// started on a free loopback port over a fresh state folder, and stopped at the end. Stop and
    /// Start stop it and start it again on the same port and state (its data is read at start).
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly string _data;
        private Process _process;
        private readonly List<string> _output = new List<string>();

        public TempFolder State { get; } = new TempFolder();
        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        public StandInServer() : this(null)
        {
        }

        private StandInServer(string data)
        {
            _data = data;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start(true);
        }

        /// <summary>A server over the given data folder (--data) instead of the shipped data.</summary>
        public static StandInServer WithData(string data) => new StandInServer(data);

        /// <summary>A server over a copy (in the given folder) of the shipped data, with one text of one file replaced.</summary>
        public static StandInServer WithDataChanged(TempFolder copy, string file, string text, string replacement)
        {
            CopyShippedData(copy);
            File.WriteAllText(copy.File(file), File.ReadAllText(copy.File(file)).Replace(text, replacement));
            return WithData(copy.Path);
        }

        /// <summary>Copies the shipped data into the folder, for a test to change before WithData.</summary>
        public static void CopyShippedData(TempFolder copy)
        {
            var shipped = Path.Combine(Path.GetDirectoryName(ServerDll()), "Data");
            foreach (var shippedFile in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                var copied = Path.Combine(copy.Path, Path.GetRelativePath(shipped, shippedFile));
                Directory.CreateDirectory(Path.GetDirectoryName(copied));
                File.Copy(shippedFile, copied);
            }
        }

        public void Start() => Start(false);

        private void Start(bool reset)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            var args = new[] { ServerDll(), "--port", Port.ToString(), "--state", State.Path }
                .Concat(reset ? new[] { "--reset" } : new string[0]).Concat(_data == null ? new string[0] : new[] { "--data", _data });
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            _process = Process.Start(start);
            DataReceivedEventHandler keep = (s, e) => { lock (_output) if (e.Data != null) _output.Add(e.Data); };
            _process.OutputDataReceived += keep;
            _process.ErrorDataReceived += keep;
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(100))
            {
                try
                {
                    if (client.GetAsync(BaseUrl + ".well-known/openid-configuration").Result.IsSuccessStatusCode)
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                }

                if (_process.HasExited || DateTime.UtcNow > deadline)
                {
                    Dispose();
                    lock (_output) throw new InvalidOperationException("The server stand-in did not answer:\n" + string.Join("\n", _output));
                }
            }
        }

        private static string ServerDll() => Repo.Built(Path.Combine("stubs", "Server"), "Server.dll");

        public void Stop()
        {
            if (_process == null)
                return;

            if (!_process.HasExited)
            {
                _process.Kill(true);
                _process.WaitForExit(10000);
            }

            _process.Dispose();
            _process = null;
        }

        public void Dispose()
        {
            Stop();
            State.Dispose();
        }
    }
}
