// The phone app started as a person starts it: in the device host (stubs/AndroidHost), from a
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

            var screen = DeviceHost.Run(DeviceHost.Phone, data.Path, "tap Button_SignIn\nshow");

            Assert.Contains("screen: LoginActivity", screen);
            Assert.Contains("Input_TeamName EditText \"\" hint=\"Team name\"", screen);
            Assert.DoesNotContain("crash:", screen);
        }
    }
}
