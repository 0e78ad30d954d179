// The phone app's Settings tab as a person uses it, in the device host against the server stand-in.
using System.Collections.Generic;
using WorkfloPlus.Tests.Doubles;
using WorkfloPlus.Tests.Server;
using Xunit;

namespace WorkfloPlus.Tests.Phone
{
    public class SettingsJobTests
    {
        [Fact]
        public void Settings_keep_the_chosen_bluetooth_device_and_media_optimisation_and_share_the_log()
        {
            using var server = new StandInServer();
            using var app = new TempFolder();
            // Each entry is a device name, an equals sign and an address, with entries separated
            // by semicolons. The same dictionary goes to both runs, so the restarted app sees the
            // same paired devices.
            var devices = new Dictionary<string, string> { ["ANDROID_BLUETOOTH_DEVICES"] = "Scanner A=AA:BB:CC:DD:EE:01;Ring scanner=AA:BB:CC:DD:EE:02" };

            // The script signs in, opens the settings tab and turns Bluetooth on. It then picks
            // list item 1, the second device ("Ring scanner", which the later check expects), and
            // confirms. Turning on media optimisation shows a dialog that is printed and then
            // dismissed. Five taps on the build version row start the log share, and the run waits
            // for the SEND intent.
            var screen = DeviceHost.RunInParts(DeviceHost.Phone, app.Path, server.BaseUrl, devices,
                ("tap Button_SignIn\ntype Input_TeamName acme\ntap Button_SignIn\nwait 10 Input_Username\ntype Input_Username alice\n" +
                 "type Input_Password alice-pw\ntap Button_SignIn\nwait 30 \"Alice Archer\"\nitem tabLayoutLanding 2\n" +
                 "check fragment_settings_switch_bluetooth\ntap fragment_settings_button_bluetooth_value\n" +
                 "item dialog_potential_companies_listview_companies 1\ntap button1\n" +
                 "check fragment_settings_switch_optimise_media_upload\nshow\ntap button1\n" +
                 "tap fragment_settings_layout_build_version\ntap fragment_settings_layout_build_version\ntap fragment_settings_layout_build_version\ntap fragment_settings_layout_build_version\ntap fragment_settings_layout_build_version\n" +
                 "wait 10 android.intent.action.SEND", null));
            // A second run on the same app folder starts the app afresh, so these screen lines
            // prove the choices were saved rather than only held in memory.
            var again = DeviceHost.RunInParts(DeviceHost.Phone, app.Path, server.BaseUrl, devices, ("item tabLayoutLanding 2\nshow", null));

            Assert.Contains("dialog: Select Bluetooth Device", screen);
            Assert.Contains("message=\"Photos and videos are reduced in size before they are uploaded.\"", screen);
            // The shared file must sit under WorkfloPlusLogs with a name made only of digits and
            // dashes.
            Assert.Matches("screen: external: android.intent.action.SEND file://.*/WorkfloPlusLogs/[0-9-]+\\.txt", screen);
            Assert.Contains("fragment_settings_switch_bluetooth Switch \"\" checked", again);
            Assert.Contains("fragment_settings_button_bluetooth_value Button \"Ring scanner\"", again);
            Assert.Contains("fragment_settings_switch_optimise_media_upload Switch \"\" checked", again);
        }
    }
}
