// The phone app (038) started as a person starts it: in the device host (stubs/AndroidHost), from a
// fresh app data folder, with a person's actions on standard input.
using System;
using System.Diagnostics;
using System.IO;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Phone
{
    public class PhoneAppStartTests
    {
        [Fact]
        public void The_app_starts_in_the_host_and_reaches_the_login_screen_with_its_team_name_field()
        {
            using var data = new TempFolder();

            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var arg in new[]
                     {
                         Repo.Built(Path.Combine("stubs", "AndroidHost"), "AndroidHost.dll"),
                         "--app", Repo.Built("WorkfloPlus.Droid", "WorkfloPlus.Droid.dll"), "--data", data.Path
                     })
                start.ArgumentList.Add(arg);

            using var host = Process.Start(start);
            host.ErrorDataReceived += (s, e) => { };
            host.BeginErrorReadLine();
            host.StandardInput.Write("tap Button_SignIn\nshow\nquit\n");
            host.StandardInput.Close();
            var screen = host.StandardOutput.ReadToEnd();
            Assert.True(host.WaitForExit(60000), screen);

            Assert.Contains("screen: LoginActivity", screen);
            Assert.Contains("Input_TeamName EditText \"\" hint=\"Team name\"", screen);
            Assert.DoesNotContain("crash:", screen);
        }
    }
}
