/*
 * Settings screen of the landing activity. It shows username, team name, app version and an
 * intranet-mode notice from the view model. The user can toggle Bluetooth and optimised media
 * upload, pick a Bluetooth device, open the system Bluetooth settings and log out. Views are
 * looked up and filled in OnCreateView, handlers attach in OnStart and detach in OnStop, and
 * OnResume resyncs the Bluetooth switch and its dimmed state. The view model drives the screen
 * through host interfaces: ShowAlert picks a dialog by id, Navigate opens login, and
 * property-change notifications refresh the views. Five taps on the build version within three
 * seconds share the latest log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Cyriro.Mobile.Application.Support.Extensions;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Components.Bluetooth;
using Java.Lang;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.Settings;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Droid.Activities;
using Xamarin.Essentials;
using Timer = System.Timers.Timer;

namespace WorkfloPlus.Droid.Fragments.Settings
{
    public class SettingsFragment : BaseFragment<SettingsViewModel>, INavigator, IHostCapability, IAlert
    {
        private TextView _labelUsernameTitle;
        private TextView _labelUsernameValue;
        private TextView _labelTeamnameTitle;
        private TextView _labelTeamnameValue;
        private TextView _labelVersionTitle;
        private TextView _labelVersionValue;
        private TextView _labelIntranetMode;
        private Button _buttonBluetoothTitle;
        private Button _buttonBluetoothValue;
        private Button _buttonOptimiseMediaUploadTitle;
        private Button _buttonOptimiseMediaUploadValue;
        private Switch _switchBluetooth;
        private Switch _switchOptimiseMediaUpload;
        private ImageButton _buttonSystemBluetoothSettings;
        private Button _buttonSignOut;
        private LinearLayout _layoutBuildVersion;

        /// <summary>
        /// Alert ids the view model passes to ShowAlert; each one selects a single case in its
        /// switch.
        /// </summary>
        private const int AlertLogoutError = 1;
        private const int AlertLogout = 2;
        private const int AlertBluetoothDevices = 3;
        private const int AlertOptimiseMediaUpload = 4;

        /// <summary>
        /// Number of taps needed on the build-version row, and the window in milliseconds, counted
        /// from the first tap, after which the count resets.
        /// </summary>
        private const int BuildTapTarget = 5;
        private const int BuildTapTimeoutMs = 3000;
        /// <summary>
        /// Taps in the current window. It is zero before the first tap and after every
        /// StopBuildTappedTimer, and zero is what makes BuildTapped start a new timer.
        /// </summary>
        private int _buildTapCounter;
        /// <summary>
        /// A new timer is created by StartBuildTappedTimer on each first tap, and
        /// StopBuildTappedTimer stops and disposes it.
        /// </summary>
        private Timer _buildTappedTimer;

        /// <summary>
        /// Kept from the constructor; used in the finishing checks and as the Intent context when
        /// moving to login.
        /// </summary>
        private readonly LandingActivity _landingActivity;

        public SettingsFragment(LandingActivity landingActivity) : base()
        {
            _landingActivity = landingActivity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_settings, container, false);
            ExperimentalFeatures.Enable("ShareFileRequest_Experimental");

            // Registration comes first so the view model can reach this fragment's INavigator and
            // IAlert implementations. The tracking call passes no payload.
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent(null);

            _labelUsernameTitle = view.FindViewById<TextView>(Resource.Id.fragment_settings_label_username_title);
            _labelUsernameValue = view.FindViewById<TextView>(Resource.Id.fragment_settings_label_username_value);
            _labelTeamnameTitle = view.FindViewById<TextView>(Resource.Id.fragment_settings_label_teamname_title);
            _labelTeamnameValue = view.FindViewById<TextView>(Resource.Id.fragment_settings_label_teamname_value);
            _labelVersionTitle = view.FindViewById<TextView>(Resource.Id.fragment_settings_label_version_title);
            _labelVersionValue = view.FindViewById<TextView>(Resource.Id.fragment_settings_label_version_value);
            _labelIntranetMode = view.FindViewById<TextView>(Resource.Id.fragment_settings_label_intranet_mode);
            _buttonBluetoothTitle = view.FindViewById<Button>(Resource.Id.fragment_settings_button_bluetooth_title);
            _buttonBluetoothValue = view.FindViewById<Button>(Resource.Id.fragment_settings_button_bluetooth_value);
            _switchBluetooth = view.FindViewById<Switch>(Resource.Id.fragment_settings_switch_bluetooth);
            _buttonSystemBluetoothSettings = view.FindViewById<ImageButton>(Resource.Id.fragment_settings_button_bluetooth_system_settings);
            _buttonOptimiseMediaUploadTitle = view.FindViewById<Button>(Resource.Id.fragment_settings_button_optimise_media_upload_title);
            _buttonOptimiseMediaUploadValue = view.FindViewById<Button>(Resource.Id.fragment_settings_button_optimise_media_upload_value);
            _switchOptimiseMediaUpload = view.FindViewById<Switch>(Resource.Id.fragment_settings_switch_optimise_media_upload);
            _buttonSignOut = view.FindViewById<Button>(Resource.Id.fragment_settings_button_logout);
            _layoutBuildVersion = view.FindViewById<LinearLayout>(Resource.Id.fragment_settings_layout_build_version);

            SetText();
            // The switch states are set before OnStart attaches the CheckedChange handlers, so
            // these first assignments do not write back to the view model.
            _switchBluetooth.Checked = ViewModel.IsBluetoothEnabled;
            _switchOptimiseMediaUpload.Checked = ViewModel.IsOptimiseMediaUploadEnabled;
            // Gone rather than Invisible, so the notice takes no space when intranet mode is off.
            _labelIntranetMode.Visibility = ViewModel.IsIntranetModeEnabled ? ViewStates.Visible : ViewStates.Gone;

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Handlers are added here and removed in OnStop, so the switches only write to the
            // view model while the fragment is started.
            _buttonSignOut.Click += ButtonSignOutButton_Click;
            _buttonBluetoothTitle.Click += ButtonBluetoothTitle_Click;
            _buttonBluetoothValue.Click += ButtonBluetoothValue_Click;
            _buttonSystemBluetoothSettings.Click += ButtonSystemBluetoothSettings_Click;
            _switchBluetooth.CheckedChange += SwitchBluetooth_CheckedChange;
            _switchOptimiseMediaUpload.CheckedChange += SwitchOptimiseMediaUpload_CheckedChange;
            _layoutBuildVersion.Click += BuildTapped;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Handlers are attached by now. If the stored flag differs from the switch,
            // SwitchBluetooth_CheckedChange runs and writes the value back; turning the switch off
            // this way also clears the selected device. UpdateViews then sets the opacity from the
            // switch.
            _switchBluetooth.Checked = ViewModel.IsBluetoothEnabled;
            UpdateViews();
        }

        public override void OnStop()
        {
            base.OnStop();

            _buttonSignOut.Click -= ButtonSignOutButton_Click;
            _buttonBluetoothTitle.Click -= ButtonBluetoothTitle_Click;
            _buttonBluetoothValue.Click -= ButtonBluetoothValue_Click;
            _buttonSystemBluetoothSettings.Click -= ButtonSystemBluetoothSettings_Click;
            _switchBluetooth.CheckedChange -= SwitchBluetooth_CheckedChange;
            _switchOptimiseMediaUpload.CheckedChange -= SwitchOptimiseMediaUpload_CheckedChange;
            _layoutBuildVersion.Click -= BuildTapped;
        }

        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            // Only LoginViewModel is handled; other target types do nothing. It starts
            // LoginActivity and finishes the landing activity, so going back does not return to
            // settings.
            if (typeof(T) == typeof(LoginViewModel))
            {
                var loginIntent = new Intent(_landingActivity, typeof(LoginActivity));
                StartActivity(loginIntent);
                _landingActivity.Finish();
            }
        }

        public void ShowAlert(int id)
        {
            // No dialog is shown while the activity is finishing or the fragment is being removed
            // or hidden.
            if (_landingActivity.IsFinishing || IsRemoving || !IsVisible)
                return;

            switch (id)
            {
                case AlertLogout:
                    // The final callback calls Logout(false), while the sign-out button calls
                    // Logout(true); the flag is interpreted by the view model.
                    AlertFactory.GetAlert(Activity, SettingsStrings.AreYouSureYouWantToLogout,
                        SettingsStrings.ItemsStillSyncing, GenericStrings.Ok, GenericStrings.Cancel,
                        null, async () => await ViewModel.Logout(false)).Show();
                    break;
                case AlertLogoutError:
                    AlertFactory.GetAlert(Activity, GenericStrings.Error, SettingsStrings.LogoutError, GenericStrings.Ok).Show();
                    break;
                case AlertBluetoothDevices:
                    // A null or empty device list falls back to an informational "no devices"
                    // alert instead of the picker.
                    var bluetoothDevices = ViewModel.GetBluetoothDevices();
                    if (bluetoothDevices != null && bluetoothDevices.Any())
                    {
                        ShowBluetoothDevicesAlert(bluetoothDevices, ViewModel.ConnectedBluetoothDevice);
                    }
                    else
                    {
                        AlertFactory.GetAlert(Activity,
                            SettingsStrings.BluetoothNoDevicesAvailableTitle,
                            SettingsStrings.BluetoothNoDevicesAvailableMessage,
                            null, null, GenericStrings.Ok).Show();
                    }

                    break;
                case AlertOptimiseMediaUpload:
                    AlertFactory.GetAlert(Activity,
                            SettingsStrings.OptimiseMediaUploadTitle,
                            SettingsStrings.OptimiseMediaUploadAlertMessage,
                            GenericStrings.Ok).Show();
                    break;
            }
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Unlike ShowAlert, this does not check visibility: only finishing or removal skips
            // the refresh.
            if (_landingActivity.IsFinishing || IsRemoving)
                return;

            switch (e.PropertyName)
            {
                case "IsBluetoothEnabled":
                // Both properties trigger UpdateViews, which reads only the Bluetooth switch.
                case "IsOptimiseMediaUploadEnabled":
                    UpdateViews();
                    break;
                case "ConnectedBluetoothDeviceName":
                    SetBluetoothDeviceText();
                    break;
            }
        }

        private void ShowBluetoothDevicesAlert(IList<BluetoothDevice> bluetoothDevices, BluetoothDevice selectedBluetoothDevice)
        {
            // The using declaration disposes the builder when the method returns; the dialog has
            // already been created and shown from it by then.
            using var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(SettingsStrings.SelectBluetoothDevice);
            View layout = LayoutInflater.Inflate(Resource.Layout.dialog_bluetooth_device_selector, null);
            ListView listView = layout.FindViewById<ListView>(Resource.Id.dialog_potential_companies_listview_companies);
            var adapter = new BluetoothDevicesAdapter();
            adapter.SetBluetoothDevices(bluetoothDevices);
            listView.Adapter = adapter;

            // Check if there is a selected device to set the checked item.
            if (selectedBluetoothDevice != null && bluetoothDevices.Any(x => x.MacAddress == selectedBluetoothDevice.MacAddress))
            {
                BluetoothDevice existingDevice =
                    bluetoothDevices.First(x => x.MacAddress == selectedBluetoothDevice.MacAddress);
                int index = bluetoothDevices.IndexOf(existingDevice);
                listView.SetItemChecked(index, true);
            }

            builder.SetView(layout);
            builder.SetOnItemSelectedListener(null);
            builder.SetPositiveButton(GenericStrings.Ok, delegate (object sender, DialogClickEventArgs e)
            {
                // CheckedItemPosition is -1 when nothing is checked, so pressing OK with no
                // selection does nothing. The upper bound keeps the index inside the list.
                if (listView.CheckedItemPosition > -1 && listView.CheckedItemPosition < bluetoothDevices.Count)
                {
                    ViewModel.BluetoothDeviceSelected(bluetoothDevices[listView.CheckedItemPosition]);
                }
            });

            // Cancel only dismisses the dialog. The cast picks the EventHandler overload so the
            // null is not ambiguous.
            builder.SetNegativeButton(GenericStrings.Cancel, (EventHandler<DialogClickEventArgs>)null);

            var alert = builder.Create();
            alert.Show();
        }

        private void SetText()
        {
            _labelUsernameTitle.Text = SettingsStrings.Username;
            _labelUsernameValue.Text = ViewModel.Username;

            _labelTeamnameTitle.Text = SettingsStrings.TeamName;
            _labelTeamnameValue.Text = ViewModel.Teamname;

            _labelVersionTitle.Text = SettingsStrings.BuildNumber;
            // The version shown is the installed package's VersionName; the flags value 0 asks for
            // no extra package data.
            var version = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0).VersionName;
            _labelVersionValue.Text = version;

            _labelIntranetMode.Text = SettingsStrings.IntranetModeEnabledMessage;

            _buttonBluetoothTitle.Text = SettingsStrings.Bluetooth;
            // The device text is set in a separate method so a ConnectedBluetoothDeviceName change
            // can refresh it alone.
            SetBluetoothDeviceText();

            _buttonSignOut.Text = SettingsStrings.Logout;

            _buttonOptimiseMediaUploadTitle.Text = SettingsStrings.OptimiseMediaUploadTitle;
            _buttonOptimiseMediaUploadValue.Text = SettingsStrings.OptimiseMediaUploadValue;
        }

        private async void ButtonSignOutButton_Click(object sender, EventArgs e)
        {
            await ViewModel.Logout(true);
        }

        private void SetBluetoothDeviceText()
        {
            // Underlines the whole name, with a span from index 0 to its length, and assigns it as
            // formatted text.
            var ss = new SpannableString(ViewModel.ConnectedBluetoothDeviceName);
            ss.SetSpan(new UnderlineSpan(),0,ss.Length(),0);
            _buttonBluetoothValue.TextFormatted = ss;
        }

        private void ButtonBluetoothValue_Click(object sender, EventArgs e)
        {
            // The title and value buttons both route to the same view-model call.
            ViewModel.ShowBluetoothDevices();
        }

        private void ButtonBluetoothTitle_Click(object sender, EventArgs e)
        {
            ViewModel.ShowBluetoothDevices();
        }

        private void ButtonSystemBluetoothSettings_Click(object sender, EventArgs e)
        {
            // Opens the system Bluetooth settings screen only when the app's Bluetooth setting is
            // on; otherwise the tap does nothing.
            if(ViewModel.IsBluetoothEnabled)
                Activity.StartActivity(new Intent("android.settings.BLUETOOTH_SETTINGS"));
        }

        private void SwitchBluetooth_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Turning the switch off also clears the selected device by passing null.
            ViewModel.IsBluetoothEnabled = e.IsChecked;
            if(!e.IsChecked)
                ViewModel.BluetoothDeviceSelected(null);
        }

        private void SwitchOptimiseMediaUpload_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ViewModel.IsOptimiseMediaUploadEnabled = e.IsChecked;
        }

        private void UpdateViews()
        {
            // Off dims the three Bluetooth controls to 35% opacity and on restores them to full.
            // Alpha only changes appearance, so the controls still receive taps.
            if (_switchBluetooth.Checked)
            {
                _buttonSystemBluetoothSettings.Alpha = 1.0f;
                _buttonBluetoothValue.Alpha = 1.0f;
                _switchBluetooth.Alpha = 1.0f;
            }
            else
            {
                _buttonSystemBluetoothSettings.Alpha = 0.35f;
                _buttonBluetoothValue.Alpha = 0.35f;
                _switchBluetooth.Alpha = 0.35f;
            }
        }

        private async void BuildTapped(object sender, EventArgs e)
        {
            // The first tap of a window starts the 3 s timer. For example, taps at 0, 0.5, 1, 1.5
            // and 2 s reach 5 and share the log. If 3 s pass after the first tap, the timer resets
            // the count to 0 first.
            if (_buildTapCounter == 0)
            {
                StartBuildTappedTimer();
            }

            _buildTapCounter++;

            if (_buildTapCounter >= BuildTapTarget)
            {
                StopBuildTappedTimer();
                // StopBuildTappedTimer has already reset the counter, so the next tap starts a
                // fresh window. The share call is posted to the UI thread.
                Activity.RunOnUiThread(async () => await ViewModel.ShareLatestLog());
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this reset runs off the
        /// UI thread.
        /// </summary>
        private void BuildTappedTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            StopBuildTappedTimer();
        }

        private void StartBuildTappedTimer()
        {
            // The first Elapsed runs BuildTappedTimerElapsed, which stops and disposes this timer.
            _buildTappedTimer = new Timer
            {
                Interval = BuildTapTimeoutMs,
                Enabled = true
            };

            _buildTappedTimer.Elapsed += BuildTappedTimerElapsed;
            _buildTappedTimer.Start();
        }

        private void StopBuildTappedTimer()
        {
            // Resets the count, detaches the handler, then stops and disposes the timer, so the
            // next first tap builds a new one.
            _buildTapCounter = 0;
            _buildTappedTimer.Elapsed -= BuildTappedTimerElapsed;
            _buildTappedTimer.Stop();
            _buildTappedTimer.Dispose();
        }
    }
}
