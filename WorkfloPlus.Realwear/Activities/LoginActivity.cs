/*
 * Drives a sign-in screen with four display states: a welcome screen with demo and sign-in
 * buttons, an initialising spinner, a device-code panel showing a code, URL and expiry, and a
 * signing-in spinner. Either button first makes sure read and write external storage permission is
 * held, storing the next step as a callback that runs once permission is present or granted.
 * Sign-in asks the view model for a device code, then checks the session status on a one-shot
 * timer, rearming it after each pending answer, until the session is verified or expires. The
 * timer is paused and resumed with the activity's stop and start, and back presses cancel work and
 * return to the welcome state.
 */
using System;
using System.Linq;
using System.Timers;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Autofac;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Authentication;
using Plugin.BreachDetector;
using Presentation.Droid.Alerts;
using Presentation.Droid.Web;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using LoginStrings = WorkfloPlus.Core.LocalizationStrings.Login.Login;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using AndroidX.Core.App;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using AndroidX.Core.Content;
using System.Threading.Tasks;

namespace WorkfloPlus.Realwear.Activities
{
    [Activity(Theme = "@style/AppTheme")]
    public class LoginActivity : BaseActivity<LoginViewModel>, INavigator, IHostCapability, IAlert
    {
        /// <summary>
        /// Request code matched in OnRequestPermissionsResult to tell this activity's storage
        /// request apart from any other, which goes to the base class.
        /// </summary>
        private const int PermissionsRequestForReadWriteExternalStorage = 9002;
        /// <summary>
        /// Delay before each device-code status check; with AutoReset off, the next five seconds
        /// start only when a pending answer rearms the timer, not on a fixed schedule.
        /// </summary>
        private const int DeviceCodeTokenPollingIntervalInMs = 5000;

        private Toolbar _toolbar;
        private TextView _labelStatus;
        private TextView _labelDeviceCode;
        private TextView _labelSignInAt;
        private TextView _labelSignInUrl;
        private TextView _labelAndEnterAccessCode;
        private TextView _labelDeviceCodeExpiry;
        private ProgressBar _progress;
        private LinearLayout _layoutButtons;
        private Button _buttonStartDemo;
        private Button _buttonSignIn;

        /// <summary>
        /// Continuation to run once storage permission is available; each button click sets it just
        /// before the permission check, so the grant result knows whether to start sign-in or the
        /// demo.
        /// </summary>
        private Action _onReadExternalStoragePermissionResult;

        /// <summary>
        /// Session id from the latest device-code result, read by every status check and by the
        /// final device-code login.
        /// </summary>
        private Guid _deviceCodeSessionId;

        private Timer _timer;
        /// <summary>
        /// True from StartDeviceCodeStatusPolling until StopDeviceCodeStatusPolling; pausing in
        /// OnStop leaves it true so OnStart knows to restart the same timer.
        /// </summary>
        private bool _deviceCodePollingEnabled;

        /// <summary>
        /// Which screen is showing; only the Show methods set it, and OnBackPressed reads it to
        /// decide whether back cancels work or leaves the activity.
        /// </summary>
        private CurrentState _currentState;

        private ILogger _logger;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_login);

            _labelStatus = FindViewById<TextView>(Resource.Id.LabelStatus);
            _labelDeviceCode = FindViewById<TextView>(Resource.Id.LabelDeviceCode);
            _labelSignInAt = FindViewById<TextView>(Resource.Id.LabelSignInAt);
            _labelSignInUrl = FindViewById<TextView>(Resource.Id.LabelSignInUrl);
            _labelAndEnterAccessCode = FindViewById<TextView>(Resource.Id.LabelAndEnterAccessCode);
            _labelDeviceCodeExpiry = FindViewById<TextView>(Resource.Id.LabelDeviceCodeExpiry);
            _progress = FindViewById<ProgressBar>(Resource.Id.Progress);
            _layoutButtons = FindViewById<LinearLayout>(Resource.Id.LayoutButtons);
            _buttonStartDemo = FindViewById<Button>(Resource.Id.ButtonStartDemo);
            _buttonSignIn = FindViewById<Button>(Resource.Id.ButtonSignIn);
            _toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);

            SetupToolbar(_toolbar, "", "", "");

            _toolbar.Background.SetAlpha(0);

            // The demo button stays visible only when the view model enables demo mode.
            if (!ViewModel.IsDemoModeEnabled)
            {
                _buttonStartDemo.Visibility = ViewStates.Gone;
            }

            // The logger is used only to record a successful demo login.
            _logger = App.Container.Resolve<ILogger>();
            SetText();
            ShowSignIn();

            // Passes this activity, which implements INavigator, IHostCapability and IAlert, to
            // the view model.
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Help commands are set on every resume, so they are back in place after returning
            // from another screen.
            SetHelp();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Handlers are attached here and detached in OnStop, so taps are handled only while
            // the activity is started and repeated starts do not stack subscriptions.
            _buttonStartDemo.Click += ButtonStartDemo_Click;
            _buttonSignIn.Click += ButtonSignIn_Click;

            // Restarts only a timer that StartDeviceCodeStatusPolling already created; before
            // polling begins nothing happens here.
            if (_deviceCodePollingEnabled)
            {
                ResumeDeviceCodePolling();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _buttonStartDemo.Click -= ButtonStartDemo_Click;
            _buttonSignIn.Click -= ButtonSignIn_Click;

            // Stopping the timer keeps status checks from running while the activity is not
            // visible; the flag stays set so OnStart can resume.
            if (_deviceCodePollingEnabled)
            {
                PauseDeviceCodePolling();
            }
        }

        public override void OnBackPressed()
        {
            // In the two spinner states back cancels the view model's request; in the device-code
            // state the polling timer is torn down first so no later tick checks a cancelled
            // session. Only on the welcome screen does back leave the activity.
            switch (_currentState)
            {
                case CurrentState.SigningIn:
                case CurrentState.Initialising:
                    ViewModel.CancelCurrentRequest();
                    ShowSignIn();
                    break;
                case CurrentState.DeviceCode:
                    StopDeviceCodeStatusPolling();
                    ViewModel.CancelCurrentRequest();
                    ShowSignIn();
                    break;
                case CurrentState.SignIn:
                    base.OnBackPressed();
                    break;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == PermissionsRequestForReadWriteExternalStorage)
            {
                // Both storage permissions must be granted to continue; if either is refused the
                // stored continuation is not run and a permission alert pointing to settings is
                // shown instead.
                if (grantResults.All(x => x == Permission.Granted))
                {
                    _onReadExternalStoragePermissionResult?.Invoke();
                }
                else
                {
                    PermissionsRequiredAlert.ShowPermissionRequiredAlert(this, GenericStrings.PermissionRequiredAlertTitle, LoginStrings.StoragePermissionDeniedAlertText, GenericStrings.PermissionRequiredAlertSettingsButton, GenericStrings.Cancel);
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        /// <summary>
        /// Opens LandingActivity whatever T and navigation object are passed, then finishes so back
        /// does not return to the login screen.
        /// </summary>
        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            var intent = new Intent(this, typeof(LandingActivity));
            StartActivity(intent);
            Finish();
        }

        public void ShowAlert(int id)
        {
            // A dialog would be attached to a window that is closing, so nothing is shown.
            if (IsFinishing)
            {
                return;
            }

            // Each known view model alert id maps to a localized title and message with an OK
            // button; any other id gets the generic sign-in failure text.
            switch (id)
            {
                case LoginViewModel.AlertIdAccessDenied:
                    ShowAlert(LoginStrings.SignInFailedTitle, LoginStrings.AccessDenied, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdAccessDeniedExternal:
                    ShowAlert(LoginStrings.SignInFailedTitle, LoginStrings.AccessDeniedExternal, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdNetworkFailure:
                    ShowAlert(LoginStrings.SignInFailedTitle, LoginStrings.NetworkFailure, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdTokenExpired:
                    ShowAlert(LoginStrings.SignInFailedTitle, LoginStrings.TokenExpired, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdCloudInternetConnectionUnavailable:
                    ShowAlert(LoginStrings.NoConnectionTitle, LoginStrings.NoInternetConnectionMessage, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdOnPremissNetworkConnectionUnavailable:
                    ShowAlert(LoginStrings.NoConnectionTitle, LoginStrings.NoNetworkConnectionMessage, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdUserAccountLocked:
                    ShowAlert(LoginStrings.AccountLockedTitle, LoginStrings.AccountLockedMessage, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdLoginRequestTimeout:
                    ShowAlert(LoginStrings.LoginTimeoutTitle, LoginStrings.LoginTimeoutMessage, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdInvalidTeam:
                    ShowAlert(LoginStrings.InvalidTeamTitle, LoginStrings.InvalidTeamMessage, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdNoExecutePermission:
                    ShowAlert(LoginStrings.NoExecutePermissionTitle, LoginStrings.NoExecutePermissionMessage, LoginStrings.Ok);
                    break;
                case LoginViewModel.AlertIdGenericFailure:
                default:
                    ShowAlert(LoginStrings.SignInFailedTitle, LoginStrings.SignInFailedMessage, LoginStrings.Ok);
                    break;
            }
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsFinishing)
            {
                return;
            }

            // Only IsBusy is handled: both buttons are disabled while the view model is busy, so a
            // second tap cannot start another request.
            if (e.PropertyName == nameof(LoginViewModel.IsBusy))
            {
                _buttonStartDemo.Enabled = !ViewModel.IsBusy;
                _buttonSignIn.Enabled = !ViewModel.IsBusy;
            }
        }

        private void SetText()
        {
            _buttonStartDemo.Text = LoginStrings.StartDemo;
            _buttonSignIn.Text = LoginStrings.SignIn;
            _labelSignInAt.Text = LoginStrings.SignInAt;
            _labelAndEnterAccessCode.Text = LoginStrings.EnterAccessCode;
        }

        private void RequestReadExternalStoragePermission()
        {
            // If either permission is missing, both are requested together and the continuation
            // waits for OnRequestPermissionsResult; if both are already granted it runs at once.
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) != Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new[] { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage }, PermissionsRequestForReadWriteExternalStorage);
            }
            else
            {
                _onReadExternalStoragePermissionResult?.Invoke();
            }
        }

        private void ButtonSignIn_Click(object sender, EventArgs e)
        {
            // The async lambda is stored as an Action, so invoking it starts sign-in without the
            // caller waiting for it to finish.
            _onReadExternalStoragePermissionResult = async () => await StartSignInProcess();
            RequestReadExternalStoragePermission();
        }

        private void ButtonStartDemo_Click(object sender, EventArgs e)
        {
            _onReadExternalStoragePermissionResult = async () => await StartDemo();
            RequestReadExternalStoragePermission();
        }

        private async Task StartSignInProcess()
        {
            ShowInitializing();
            // A null result means no device code was issued and the screen returns to welcome;
            // otherwise the code is shown and the session id stored before polling starts, so
            // every tick reads the current session.
            var signInCodeResult = await ViewModel.HandleSignInForRealwear();
            if (signInCodeResult != null)
            {
                ShowDeviceCode(signInCodeResult.Token, signInCodeResult.SignInDisplayUrl, signInCodeResult.ExpiryInMinutes);
                _deviceCodeSessionId = signInCodeResult.SessionId;
                StartDeviceCodeStatusPolling();
            }
            else
            {
                ShowSignIn();
            }
        }

        private async Task StartDemo()
        {
            ShowSigningIn();
            var response = await ViewModel.HandleDemoAccountSignInForRealwear();
            // On success only a debug line is written here, and the screen stays on the signing-in
            // spinner; any other response returns to welcome.
            if (response == LoginResponse.Success)
            {
                _logger.Debug("Logged in");
            }
            else
            {
                ShowSignIn();
            }
        }

        /// <summary>
        /// Each Show method sets the visibility of every view and the current state, so moving
        /// between any two states leaves nothing from the previous one visible.
        /// </summary>
        private void ShowSigningIn()
        {
            _currentState = CurrentState.SigningIn;
            _labelDeviceCode.Visibility = ViewStates.Gone;
            _labelSignInAt.Visibility = ViewStates.Gone;
            _labelSignInUrl.Visibility = ViewStates.Gone;
            _labelDeviceCodeExpiry.Visibility = ViewStates.Gone;
            _labelAndEnterAccessCode.Visibility = ViewStates.Gone;
            _layoutButtons.Visibility = ViewStates.Gone;
            _progress.Visibility = ViewStates.Visible;
            _labelStatus.Visibility = ViewStates.Visible;
            _labelStatus.Text = LoginStrings.SigningIn;
            SetupToolbar(_toolbar, "", "", "");
        }

        private void ShowSignIn()
        {
            _currentState = CurrentState.SignIn;
            _labelDeviceCode.Visibility = ViewStates.Gone;
            _labelSignInAt.Visibility = ViewStates.Gone;
            _labelSignInUrl.Visibility = ViewStates.Gone;
            _labelDeviceCodeExpiry.Visibility = ViewStates.Gone;
            _labelAndEnterAccessCode.Visibility = ViewStates.Gone;
            _layoutButtons.Visibility = ViewStates.Visible;
            _progress.Visibility = ViewStates.Gone;
            _labelStatus.Visibility = ViewStates.Visible;
            // The welcome text is filled with the app's label as read from the package manager.
            _labelStatus.Text = string.Format(LoginStrings.WelcomeToApp, ApplicationInfo.LoadLabel(PackageManager));
            SetupToolbar(_toolbar, "", "", "");
        }

        private void ShowInitializing()
        {
            _currentState = CurrentState.Initialising;
            _labelDeviceCode.Visibility = ViewStates.Gone;
            _labelSignInAt.Visibility = ViewStates.Gone;
            _labelSignInUrl.Visibility = ViewStates.Gone;
            _labelDeviceCodeExpiry.Visibility = ViewStates.Gone;
            _labelAndEnterAccessCode.Visibility = ViewStates.Gone;
            _layoutButtons.Visibility = ViewStates.Gone;
            _progress.Visibility = ViewStates.Visible;
            _labelStatus.Visibility = ViewStates.Visible;
            _labelStatus.Text = LoginStrings.Initializing;
            SetupToolbar(_toolbar, "", "", "");
        }

        private void ShowDeviceCode(string deviceCode, string signInUrl, int expiryInMinutes)
        {
            _currentState = CurrentState.DeviceCode;
            _labelDeviceCode.Visibility = ViewStates.Visible;
            _labelDeviceCode.Text = deviceCode;
            _labelSignInAt.Visibility = ViewStates.Visible;
            _labelSignInUrl.Visibility = ViewStates.Visible;
            _labelSignInUrl.Text = signInUrl;
            _labelDeviceCodeExpiry.Visibility = ViewStates.Visible;
            _labelDeviceCodeExpiry.Text = string.Format(LoginStrings.ActiveFor, expiryInMinutes);
            _labelAndEnterAccessCode.Visibility = ViewStates.Visible;
            _layoutButtons.Visibility = ViewStates.Gone;
            _progress.Visibility = ViewStates.Gone;
            _labelStatus.Visibility = ViewStates.Gone;

            // Only the device-code state fills the toolbar, with back and help entries; every
            // other state passes empty strings.
            SetupToolbar(_toolbar, GenericStrings.NavigateBack, string.Empty, GenericStrings.ShowHelp);
        }

        private void StartDeviceCodeStatusPolling()
        {
            // The flag guard stops a second call from creating another timer while one is active;
            // AutoReset off makes each timer fire once until rearmed.
            if (!_deviceCodePollingEnabled)
            {
                _timer = new Timer(DeviceCodeTokenPollingIntervalInMs);
                _timer.AutoReset = false;
                _timer.Elapsed += Timer_Elapsed;
                _timer.Start();
                _deviceCodePollingEnabled = true;
            }
        }

        private void PauseDeviceCodePolling()
        {
            _timer?.Stop();
        }

        private void ResumeDeviceCodePolling()
        {
            _timer?.Start();
        }

        private void StopDeviceCodeStatusPolling()
        {
            // Unsubscribes, disposes and clears the timer and resets the flag, so OnStart and
            // OnStop stop touching it; calling it while polling is off does nothing.
            if (_deviceCodePollingEnabled)
            {
                _timer.Stop();
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
                _timer = null;
                _deviceCodePollingEnabled = false;
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the status check and every view change
            // it leads to are run on the UI thread.
            RunOnUiThread(async () =>
            {
                var result = await ViewModel.GetDeviceCodeSessionStatus(_deviceCodeSessionId);
                switch (result)
                {
                    // Polling stops before the final login so no further ticks arrive while it
                    // runs; a failed login returns to the welcome screen.
                    case DeviceCodeSessionStatusResult.VerifiedCompleted:
                        StopDeviceCodeStatusPolling();
                        ShowSigningIn();
                        var response = await ViewModel.LoginWithDeviceCodeSession(_deviceCodeSessionId);
                        if (response != LoginResponse.Success)
                        {
                            ShowSignIn();
                        }

                        break;

                    // Expiry stops polling, returns to welcome and raises an alert by numeric id
                    // through ShowAlert.
                    case DeviceCodeSessionStatusResult.Expired:
                        StopDeviceCodeStatusPolling();
                        ShowSignIn();
                        ShowAlert(605);
                        break;

                    default:
                        // Any other status rearms the one-shot timer for another check five
                        // seconds later; the null check covers a back press having stopped and
                        // cleared the timer during the await.
                        _timer?.Start();
                        break;

                }
            });
        }

        private void SetHelp()
        {
            // Registers back, demo and sign-in as help commands; the same list is used whatever
            // state the screen is in.
            var commands = new System.Collections.Generic.List<string>();
            commands.Add(GenericStrings.NavigateBack);
            commands.Add(LoginStrings.StartDemo);
            commands.Add(LoginStrings.SignIn);
            SetHelpCommands(commands);
        }

        private void ShowAlert(string title, string message, string positiveButtonText)
        {
            // Builds a dialog that can only be closed with its button, whose handler does nothing
            // beyond the dialog's own dismissal; the builder is disposed after Create, the shown
            // dialog is not.
            using (var alert = new AlertDialog.Builder(this))
            {
                alert.SetTitle(title);
                alert.SetMessage(message);
                alert.SetPositiveButton(positiveButtonText, (sender, e) => { });
                alert.SetCancelable(false);
                alert.Create().Show();
            }
        }

        /// <summary>
        /// Screen states, set by the Show methods and read by OnBackPressed.
        /// </summary>
        private enum CurrentState
        {
            SignIn,
            Initialising,
            DeviceCode,
            SigningIn
        }
    }
}
