/*
 * Chooses the first screen at launch: OnCreate registers the activity with the view model as its
 * host, then passes the intent's data string, which may be null, to SelectInitialScreen. Navigate
 * maps the requested view model type to the login, landing or job details activity and finishes
 * this activity in every case. ShowAlert builds dialogs that cannot be cancelled, wiring their
 * single button after the dialog is shown so the click can open app settings, go to the landing
 * screen or just close this activity.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.Landing;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// Launcher activity; NoHistory keeps it out of the back stack once another activity starts.
    /// </summary>
    [Activity(
        Label = "@string/app_name",
        MainLauncher = true,
        NoHistory = true,
        Icon = "@mipmap/icon",
        Theme = "@style/SplashTheme")]
    public class SplashScreenActivity : BaseActivity<SplashScreenViewModel>, INavigator, IHostCapability, IAlert, IStoragePermissions
    {
        /// <summary>
        /// The dialog and its positive button are kept in fields so the button's click handler can
        /// be detached when the dialog is dismissed.
        /// </summary>
        private Android.App.AlertDialog _blockerDialog;
        private Button _buttonDialogPositive;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_splashscreen);

            ViewModel.TrackViewStartEvent();
            ViewModel.RegisterHostCapability(this);

            // Registration comes before this call so the view model already has its host when it
            // picks a screen.
            await ViewModel.SelectInitialScreen(Intent?.DataString);
        }

        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            // A type other than the three listed starts nothing, but the activity still finishes;
            // for job details navigationObject must be a JobDetailsNavigation or the cast throws.
            if (typeof(T) == typeof(LoginViewModel))
            {
                StartActivity(new Intent(ApplicationContext, typeof(LoginActivity)));
            }
            else if (typeof(T) == typeof(LandingViewModel))
            {
                StartActivity(new Intent(ApplicationContext, typeof(LandingActivity)));
            }
            else if (typeof(T) == typeof(JobDetailsViewModel))
            {
                StartActivity(JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, (JobDetailsNavigation)navigationObject));
            }

            Finish();
        }

        /// <summary>
        /// True if the app has both read and write external storage permissions
        /// </summary>
        public bool CheckHasStoragePermission()
        {
            return ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) == Permission.Granted
                && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) == Permission.Granted;
        }

        public void ShowAlert(int id)
        {
            if (IsFinishing)
            {
                return;
            }

            // Ids 1, 2 and 3 select the storage permission, invalid deep link and root detected
            // dialogs; any other id shows nothing.
            switch (id)
            {
                case 1:
                    using (AlertDialog.Builder alert = new AlertDialog.Builder(this))
                    {
                        alert.SetTitle(GenericStrings.StoragePermissionsDenied);
                        alert.SetMessage(GenericStrings.StoragePermissionRationale);
                        alert.SetCancelable(false);
                        // A null listener is given and Click is attached after Show, because the
                        // button exists only once the dialog is shown, and a handler wired this
                        // way does not close the dialog by itself.
                        alert.SetPositiveButton(LandingStrings.ShowSettings, (EventHandler<DialogClickEventArgs>)null);
                        _blockerDialog = alert.Create();
                    }
                    _blockerDialog.Show();
                    _blockerDialog.SetCanceledOnTouchOutside(false);
                    _buttonDialogPositive = _blockerDialog.GetButton((int)DialogButtonType.Positive);
                    _buttonDialogPositive.Click += DialogPositiveButton_Click;
                    break;
                case 2:
                    using (AlertDialog.Builder alert = new AlertDialog.Builder(this))
                    {
                        alert.SetTitle(GenericStrings.InvalidDeepLink);
                        alert.SetMessage(GenericStrings.InvalidDeepLinkMessage);
                        alert.SetCancelable(false);
                        alert.SetPositiveButton(GenericStrings.Ok, (EventHandler<DialogClickEventArgs>)null);
                        _blockerDialog = alert.Create();
                    }
                    _blockerDialog.Show();
                    _blockerDialog.SetCanceledOnTouchOutside(false);
                    _buttonDialogPositive = _blockerDialog.GetButton((int)DialogButtonType.Positive);
                    _buttonDialogPositive.Click += DialogInvalidDeepLinkOk_Click;
                    break;
                case 3:
                    using (AlertDialog.Builder alert = new AlertDialog.Builder(this))
                    {
                        alert.SetTitle(GenericStrings.Error);
                        alert.SetMessage(GenericStrings.RootDetectedDroid);
                        alert.SetCancelable(false);
                        alert.SetPositiveButton(GenericStrings.Ok, (EventHandler<DialogClickEventArgs>)null);
                        _blockerDialog = alert.Create();
                    }
                    _blockerDialog.Show();
                    _blockerDialog.SetCanceledOnTouchOutside(false);
                    _buttonDialogPositive = _blockerDialog.GetButton((int)DialogButtonType.Positive);
                    _buttonDialogPositive.Click += DialogRootedOkButton_Click;
                    break;
            }
        }

        private void DialogPositiveButton_Click(object sender, EventArgs e)
        {
            // Closes the dialog and this activity, then opens this app's page in system settings
            // so storage permission can be granted there.
            DismissBlockerDialog();
            Finish();
            ShowApplicationSettings();
        }

        private void DialogInvalidDeepLinkOk_Click(object sender, EventArgs e)
        {
            // Asks the view model for the landing screen, then closes this activity.
            ViewModel.GoToLandingScreen();
            Finish();
        }

        private void DismissBlockerDialog()
        {
            _blockerDialog.Dismiss();
            _buttonDialogPositive.Click -= DialogPositiveButton_Click;
        }

        private void DialogRootedOkButton_Click(object sender, EventArgs e)
        {
            Finish();
        }

        private void ShowApplicationSettings()
        {
            // The "package:" URI points the settings screen at this app's own entry.
            StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName)));
        }
    }
}
