/*
 * Shows the signed-in user, team, build and intranet mode, and lets the user toggle media upload
 * optimisation or log out through SettingsViewModel. Views are found and filled once in OnCreate.
 * Their handlers are attached in OnStart and detached in OnStop, so input reaches the view model
 * only while the screen is started. The view model answers through IsBusy changes, ShowAlert ids
 * and Navigate, which it can call because OnCreate registers this activity as its host. The button
 * starts Logout(true); the still-syncing dialog's callback calls Logout(false).
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.Settings;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// Who is signed in to which team, the build, media upload optimisation and signing out.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class SettingsActivity : BaseActivity<SettingsViewModel>, INavigator, IHostCapability, IAlert
    {
        /// <summary>
        /// These two fields are assigned in OnCreate and used by the OnStart and OnStop handlers
        /// and the IsBusy update, so they must be set before OnStart.
        /// </summary>
        private Switch _switchOptimiseMediaUpload;
        private Button _buttonLogout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_settings);
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
            SetupToolbar(FindViewById<Toolbar>(Resource.Id.toolbar), GenericStrings.NavigateBack, SettingsStrings.Title, GenericStrings.ShowHelp);

            FindViewById<TextView>(Resource.Id.label_username).Text = $"{SettingsStrings.Username}: {ViewModel.Username}";
            FindViewById<TextView>(Resource.Id.label_team_name).Text = $"{SettingsStrings.TeamName}: {ViewModel.Teamname}";
            // The build line shows the installed package's VersionName; flag 0 asks the package
            // manager for no extra package data.
            FindViewById<TextView>(Resource.Id.label_build_number).Text =
                $"{SettingsStrings.BuildNumber}: {PackageManager.GetPackageInfo(PackageName, 0).VersionName}";
            var labelIntranetMode = FindViewById<TextView>(Resource.Id.label_intranet_mode);
            labelIntranetMode.Text = SettingsStrings.IntranetModeEnabledMessage;
            // The label's text is always set, but it is shown only when intranet mode is enabled
            // and otherwise takes no space.
            labelIntranetMode.Visibility = ViewModel.IsIntranetModeEnabled ? ViewStates.Visible : ViewStates.Gone;

            _switchOptimiseMediaUpload = FindViewById<Switch>(Resource.Id.switch_optimise_media_upload);
            _switchOptimiseMediaUpload.Text = SettingsStrings.OptimiseMediaUploadTitle;
            // The initial state is set before OnStart attaches CheckedChange, so loading it never
            // writes back to the view model.
            _switchOptimiseMediaUpload.Checked = ViewModel.IsOptimiseMediaUploadEnabled;
            _buttonLogout = FindViewById<Button>(Resource.Id.button_logout);
            _buttonLogout.Text = SettingsStrings.Logout;
        }

        protected override void OnStart()
        {
            base.OnStart();
            _switchOptimiseMediaUpload.CheckedChange += SwitchOptimiseMediaUpload_CheckedChange;
            // OnStart runs on every return to view. Without the matching removal in OnStop, each
            // restart would add another handler, and one tap would call Logout several times.
            _buttonLogout.Click += ButtonLogout_Click;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _switchOptimiseMediaUpload.CheckedChange -= SwitchOptimiseMediaUpload_CheckedChange;
            _buttonLogout.Click -= ButtonLogout_Click;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The help commands are set again on each resume, using the same strings as the back
            // action, the switch's text and the logout button's text.
            SetHelpCommands(new List<string> { GenericStrings.NavigateBack, SettingsStrings.OptimiseMediaUploadTitle, SettingsStrings.Logout });
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.IsBusy))
            {
                // The button stays disabled while the view model is busy, so repeated taps cannot
                // start overlapping logouts.
                RunOnUiThread(() => _buttonLogout.Enabled = !ViewModel.IsBusy);
            }
        }

        /// <summary>
        /// After signing out the login screen is on its way (the logout controller starts it); the
        /// signed-in screens close.
        /// </summary>
        public void Navigate<TViewModel>(object navigationObject = null) where TViewModel : BaseViewModel
        {
            // Only the login target is handled. FinishAffinity closes this activity and the ones
            // below it in the task that share its affinity.
            if (typeof(TViewModel) == typeof(LoginViewModel))
            {
                FinishAffinity();
            }
        }

        public void ShowAlert(int id)
        {
            // No dialog is shown for an activity that is finishing.
            if (IsFinishing)
            {
                return;
            }

            // The id is compared with SettingsViewModel's alert constants; any other id shows
            // nothing.
            switch (id)
            {
                case SettingsViewModel.AlertLogoutError:
                    AlertFactory.GetAlert(this, GenericStrings.Error, SettingsStrings.LogoutError, GenericStrings.Ok).Show();
                    break;
                case SettingsViewModel.AlertLogout:
                    // This dialog's callback calls Logout(false), unlike the button's
                    // Logout(true).
                    AlertFactory.GetAlert(this, SettingsStrings.Logout, SettingsStrings.ItemsStillSyncing, SettingsStrings.Logout, null,
                        GenericStrings.Cancel, async () => await ViewModel.Logout(false)).Show();
                    break;
                case SettingsViewModel.AlertOptimiseMediaUpload:
                    AlertFactory.GetAlert(this, SettingsStrings.OptimiseMediaUploadTitle, SettingsStrings.OptimiseMediaUploadAlertMessage, GenericStrings.Ok).Show();
                    break;
            }
        }

        private void SwitchOptimiseMediaUpload_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Reports the tap to the activity as user interaction before the setting changes.
            OnUserInteraction();
            // The new state is written straight to the view model; the switch itself does not
            // revert on failure.
            ViewModel.IsOptimiseMediaUploadEnabled = e.IsChecked;
        }

        private async void ButtonLogout_Click(object sender, EventArgs e)
        {
            OnUserInteraction();
            await ViewModel.Logout(true);
        }
    }
}
