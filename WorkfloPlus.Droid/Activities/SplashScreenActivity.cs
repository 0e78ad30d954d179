/*
 * Serves as the app's launch screen and also opens for links with the workfloplus scheme. On
 * create it hands itself to its view model, since it implements the navigator, alert and storage
 * permission interfaces, and then asks the view model to choose the first screen from the link
 * data. Navigate starts the login, landing or job details screen and then closes the splash.
 * ShowAlert presents one of three non-cancelable dialogs; each OK button finishes the activity
 * after opening the app settings, the landing screen or nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using Autofac;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Services.Support.Download.Droid;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.Landing;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Droid.Activities.Navigation;

namespace WorkfloPlus.Droid.Activities
{
    [IntentFilter(new String[] { Intent.ActionView },
             Categories = new String[] { Intent.ActionView, Intent.CategoryBrowsable, Intent.CategoryDefault },
             DataScheme = "workfloplus")]
    [Activity(Label = "@string/app_name", MainLauncher = true, NoHistory = true, Icon = "@mipmap/icon", Theme = "@style/SplashScreenActivityTheme")]
    public class SplashScreenActivity : BaseActivity<SplashScreenViewModel>, INavigator, IHostCapability, IAlert, IStoragePermissions
    {
        // Holds the dialog that ShowAlert created last; _buttonDialogPositive is its OK button.
        private AlertDialog _blockerDialog;
        private Android.Widget.Button _buttonDialogPositive;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_splashscreen);

            // Phones are locked to portrait; tablets keep any orientation.
            if (!this.IsTablet())
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            ViewModel.TrackViewStartEvent();
            ViewModel.RegisterHostCapability(this);

            // DataString is null for a normal launch and holds the link for a deep link.
            // RegisterHostCapability runs first, so the view model already has this activity when
            // it chooses a screen.
            await ViewModel.SelectInitialScreen(Intent?.DataString);
        }
        
        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            // Login skips the download status refresh that every other target triggers.
            if (typeof(T) == typeof(LoginViewModel))
            {
                StartActivity(new Intent(ApplicationContext, typeof(LoginActivity)));
            }
            else
            {
                //check download statuses on app resume/launch
                App.Container.Resolve<IDroidDownloadService>().UpdateAllDownloadTaskStatesAsync();

                if (typeof(T) == typeof(LandingViewModel))
                {
                    StartActivity(new Intent(ApplicationContext, typeof(LandingActivity)));
                }
                if (typeof(T) == typeof(JobDetailsViewModel))
                {
                    // navigationObject must be a JobDetailsNavigation here; the cast throws for
                    // any other type.
                    StartActivity(JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, (JobDetailsNavigation)navigationObject));
                }
            }
            // Runs whatever T is, even one that matches no branch.
            Finish();
        }

        public bool CheckHasStoragePermission()
        {
            // Applies the same read-and-write rule that BaseActivity.OnCreate enforces on other
            // screens.
            return ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted &&
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted;
        }

        #region alert
        public void ShowAlert(int id)
        {
            // Ids other than the three handled below are ignored.
            if (IsFinishing)
                return;

            switch (id)
            {
                case (int)AlertId.PERMISSIONS_DENIED:
                    using (var builder = new Android.App.AlertDialog.Builder(this))
                    {
                        builder.SetTitle(GenericStrings.StoragePermissionsDenied);
                        builder.SetMessage(GenericStrings.StoragePermissionRationale);
                        builder.SetCancelable(false);
                        // The positive button gets no handler here. After Show, GetButton returns
                        // the button and a Click handler is attached to it directly. That handler
                        // replaces the dialog's own listener, so the dialog stays open unless the
                        // handler dismisses it.
                        builder.SetPositiveButton(LandingStrings.ShowSettings, (EventHandler<DialogClickEventArgs>)null);

                        _blockerDialog = builder.Create();
                    }

                    _blockerDialog.Show();
                    _blockerDialog.SetCanceledOnTouchOutside(false);
                    _buttonDialogPositive = _blockerDialog.GetButton((int)DialogButtonType.Positive);
                    _buttonDialogPositive.Click += DialogPositiveButton_Click;
                    break;

                case (int)AlertId.INVALID_DEEPLINK:
                    using (var builder = new Android.App.AlertDialog.Builder(this))
                    {
                        builder.SetTitle(GenericStrings.InvalidDeepLink);
                        builder.SetMessage(GenericStrings.InvalidDeepLinkMessage);
                        builder.SetCancelable(false);
                        builder.SetPositiveButton(GenericStrings.Ok, (EventHandler<DialogClickEventArgs>)null);

                        _blockerDialog = builder.Create();
                    }

                    _blockerDialog.Show();
                    _blockerDialog.SetCanceledOnTouchOutside(false);
                    _buttonDialogPositive = _blockerDialog.GetButton((int)DialogButtonType.Positive);
                    _buttonDialogPositive.Click += DialogInvalidDeepLinkOk_Click;
                    break;

                case (int)AlertId.ROOT_DETECTED:
                    using (var builder = new Android.App.AlertDialog.Builder(this))
                    {
                        builder.SetTitle(GenericStrings.Error);
                        // The message is formatted with the app's label, taken from the package
                        // manager.
                        builder.SetMessage(string.Format(GenericStrings.RootDetectedDroid, ApplicationInfo.LoadLabel(PackageManager)));
                        builder.SetCancelable(false);
                        builder.SetPositiveButton(GenericStrings.Ok, (EventHandler<DialogClickEventArgs>)null);

                        _blockerDialog = builder.Create();
                    }

                    _blockerDialog.Show();
                    _blockerDialog.SetCanceledOnTouchOutside(false);
                    _buttonDialogPositive = _blockerDialog.GetButton((int)DialogButtonType.Positive);
                    _buttonDialogPositive.Click += DialogRootedOkButton_Click;
                    break;
            }
        }

        private void DialogPositiveButton_Click(object sender, System.EventArgs e)
        {
            // The dialog is dismissed explicitly because the directly attached handler keeps it
            // from closing itself. The app's system settings page then opens, where storage access
            // can be granted.
            DismissBlockerDialog();

            Finish();
            ShowApplicationSettings();
        }

        private void DialogInvalidDeepLinkOk_Click(object sender, System.EventArgs e)
        {
            // The view model goes to the landing screen instead of the invalid link's target.
            ViewModel.GoToLandingScreen();

            Finish();
        }

        private void DismissBlockerDialog()
        {
            _blockerDialog.Dismiss();
            _buttonDialogPositive.Click -= DialogPositiveButton_Click;
        }

        private void DialogRootedOkButton_Click(object sender, System.EventArgs e)
        {
            Finish();
        }

        private void ShowApplicationSettings()
        {
            // The package: URI with this app's package name opens the settings details page for
            // this app.
            StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
        }
        #endregion
    }
}
