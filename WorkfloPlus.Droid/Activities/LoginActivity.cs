/*
 * Drives the login screen through three pages tracked in _currentPage: a splash logo, a team-name
 * entry that the view model checks, and a credentials page. The credentials page offers username
 * and password and, as the view model allows, Google, Microsoft and Auth0 sign-in. Button taps and
 * keyboard actions lead into SignIn, most of them after a storage permission check. Each external
 * provider's result comes back through its own Handle…SignInResult method and is passed to
 * ViewModel.HandleSignInWithExternalOAuthToken. UpdateViewForSigningInState(true) locks the form
 * and shows a spinner before each request, and the false call rebuilds it from the view model's
 * Allow flags. Five quick taps on the logo open a dialog for overriding the server URL, and
 * Navigate replaces this activity with LandingActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using Auth0.OidcClient;
using Autofac;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Models.Authentication;
using Microsoft.Identity.Client;
using Presentation.Droid.Web;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.Login;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewModels.ViewMessages;

namespace WorkfloPlus.Droid.Activities
{
    /// <summary>
    /// SingleTop together with the browsable intent filter for the custom scheme means a browser
    /// redirect to that scheme reaches the running instance through OnNewIntent rather than
    /// starting a second login screen. Handling screen size and orientation changes here keeps the
    /// activity alive across rotation, so the current page, open sign-in clients and logo tap state
    /// are not rebuilt.
    /// </summary>
    [Activity(Theme = "@style/LoginActivityTheme", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, DataScheme = "workfloplusauth", Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    public class LoginActivity : 
        BaseActivity<LoginViewModel>,
        INavigator,
        IHostCapability,
        IAlert,
        GoogleApiClient.IOnConnectionFailedListener,
        TextView.IOnEditorActionListener,
        ViewTreeObserver.IOnGlobalLayoutListener
    {
        // Pages of the login flow. SignIn, OnBackPressed and UpdateViewForSigningInState branch on
        // which one is showing, and only the Show… methods change it.
        private enum CurrentPage { Splash, TeamName, Credentials }

        // Request codes that tell results apart in OnActivityResult and
        // OnRequestPermissionsResult; any other code goes on to the base class (and, for activity
        // results, to MSAL).
        private const int RequestCodeGoogleSignin = 9001;
        private const int PermissionsRequestForReadWriteExternalStorage = 9002;
        // Logo taps must reach LogoClickTarget within LogoClickTimeoutMs of the first tap. For
        // example, five taps within 3000 ms open the server URL dialog, while a tap that comes
        // after the timer has fired counts as the first of a new series.
        private const int LogoClickTimeoutMs = 3000;
        private const int LogoClickTarget = 5;

        private IExternalBrowser _externalBrowser;

        private ImageView _imageLogo;
        private ImageView _imageProgressIndicator;
        private EditText _inputUsername;
        private EditText _inputPassword;
        private EditText _inputTeamName;
        private Button _buttonSignIn;
        private TextView _labelUsernamePasswordPrompt;
        private ImageButton _buttonSignInGoogle;
        private ImageButton _buttonSignInMicrosoft;
        private Button _buttonSignInAuth0;
        private RelativeLayout _layoutProgress;
        private LinearLayout _layoutSignInFields;
        private LinearLayout _layoutTeamNameFields;
        private ImageButton _buttonBackToWelcomeScreen;
        private ImageButton _buttonBackToTeamNameScreen;
        private ImageButton _buttonCloudOnlyBackToTeamNameScreen;
        private GoogleApiClient _googleApiClient;
        private ILogger _logger;
        private RelativeLayout _loginOuterLayout;
        private RelativeLayout _layoutCloudOnlySignInFields;
        private FrameLayout _layoutCloudOnlySignInGoogle;
        private FrameLayout _layoutCloudOnlySignInMicrosoft;
        private FrameLayout _layoutCloudOnlySignInAuth0;
        private TextView _labelCloudOnlySignInGoogle;
        private TextView _labelCloudOnlySignInMicrosoft;
        private TextView _labelCloudOnlySignInAuth0;
        private RelativeLayout _layoutAlternativeLoginsDivider;
        // Rebuilt by ShowServerUrlDialog on every opening; its buttons and input are kept in the
        // fields below so DismissServerUrlDialog can detach the handlers attached to them.
        private AlertDialog _alertServerUrlDialog;
        private EditText _inputServerUrl;
        private Button _buttonServerUrlSave;
        private Button _buttonServerUrlReset;
        private Button _buttonServerUrlCancel;
        // Starts on Splash. A new page must set this in its Show… method, because back navigation
        // and SignIn read it to decide the next step.
        private CurrentPage _currentPage = CurrentPage.Splash;
        // Each of these two clients lives for one Microsoft or Auth0 attempt and is cleared by the
        // matching result handler, so the next tap builds a new one from current view model
        // settings.
        private IPublicClientApplication _publicClientApplication;
        private IAuth0Client _auth0Client;
        // Taps in the current series; StopLogoClickTimer resets it to zero.
        private int _logoClickCounter;
        // Created on the first tap of a series and disposed by StopLogoClickTimer, either when it
        // fires or when the target count is reached. System.Timers.Timer raises Elapsed on a
        // thread-pool thread, not on the UI thread.
        private Timer _logoClickTimer;
        // True only while Auth0 LoginAsync is being awaited. OnStart reads it, together with a
        // non-null _auth0Client, to tell that a browser sign-in is still outstanding when the
        // activity returns to the foreground.
        private bool _isLoggingIn;

        // Back steps one page at a time, from credentials to team name and from team name to
        // splash, calling ViewModel.CancelCurrentRequest before each step. Only on the splash page
        // does the default back behaviour run.
        public override void OnBackPressed()
        {
            if (_currentPage == CurrentPage.TeamName)
            {
                ViewModel.CancelCurrentRequest();
                ShowSplashLogo();
            }
            else if (_currentPage == CurrentPage.Credentials)
            {
                ViewModel.CancelCurrentRequest();
                ShowTeamNameFields();
            }
            else
                base.OnBackPressed();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Login);

            // Phones are locked to portrait. Tablets keep free rotation, which the
            // ConfigurationChanges setting handles without recreating the activity.
            if (!this.IsTablet())
                RequestedOrientation = ScreenOrientation.Portrait;

            // Every view lookup has to come before SetText and the listener registration below,
            // because both dereference these fields.
            _buttonSignIn = FindViewById<Button>(Resource.Id.Button_SignIn);
            _buttonSignInGoogle = FindViewById<ImageButton>(Resource.Id.Button_SignInGoogle);
            _buttonSignInMicrosoft = FindViewById<ImageButton>(Resource.Id.Button_SignInMicrosoft);
            _buttonSignInAuth0 = FindViewById<Button>(Resource.Id.Button_SignInAuth0);
            _inputUsername = FindViewById<EditText>(Resource.Id.Input_Username);
            _inputPassword = FindViewById<EditText>(Resource.Id.Input_Password);
            _inputTeamName = FindViewById<EditText>(Resource.Id.Input_TeamName);
            _imageLogo = FindViewById<ImageView>(Resource.Id.Image_Logo);
            _imageProgressIndicator = FindViewById<ImageView>(Resource.Id.Image_LoginProgress);
            _layoutProgress = FindViewById<RelativeLayout>(Resource.Id.Reveal_Progress);
            _layoutSignInFields = FindViewById<LinearLayout>(Resource.Id.Layout_Fields_SignIn);
            _layoutTeamNameFields = FindViewById<LinearLayout>(Resource.Id.Layout_Fields_TeamName);
            _buttonBackToWelcomeScreen = FindViewById<ImageButton>(Resource.Id.Button_BackToWelcome);
            _buttonBackToTeamNameScreen = FindViewById<ImageButton>(Resource.Id.Button_BackToTeamName);
            _buttonCloudOnlyBackToTeamNameScreen = FindViewById<ImageButton>(Resource.Id.Button_CloudOnlyBackToTeamName);
            _loginOuterLayout = FindViewById<RelativeLayout>(Resource.Id.Layout_OuterLogin);
            _layoutCloudOnlySignInFields = FindViewById<RelativeLayout>(Resource.Id.CloudOnlySignIn_Fields);
            _layoutCloudOnlySignInGoogle = FindViewById<FrameLayout>(Resource.Id.CloudOnlySignIn_SignInGoogle);
            _layoutCloudOnlySignInMicrosoft = FindViewById<FrameLayout>(Resource.Id.CloudOnlySignIn_SignInMicrosoft);
            _layoutCloudOnlySignInAuth0 = FindViewById<FrameLayout>(Resource.Id.CloudOnlySignIn_SignInAuth0);
            _labelUsernamePasswordPrompt = FindViewById<TextView>(Resource.Id.Text_UsernamePasswordPrompt);
            _labelCloudOnlySignInGoogle = FindViewById<TextView>(Resource.Id.CloudOnlySignIn_Google_Text);
            _labelCloudOnlySignInMicrosoft = FindViewById<TextView>(Resource.Id.CloudOnlySignIn_Microsoft_Text);
            _labelCloudOnlySignInAuth0 = FindViewById<TextView>(Resource.Id.CloudOnlySignIn_Auth0_Text);
            _layoutAlternativeLoginsDivider = FindViewById<RelativeLayout>(Resource.Id.Layout_LoginDivider);
            // The activity itself is the global layout listener and the password field's editor
            // listener, so Done or Go on the password keyboard runs OnEditorAction.
            _loginOuterLayout.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            _inputPassword.SetOnEditorActionListener(this);
            SetText();

            // Dependencies come from the app's Autofac container. RegisterHostCapability hands
            // this activity to the view model as its IHostCapability.
            _externalBrowser = App.Container.Resolve<IExternalBrowser>();
            _logger = App.Container.Resolve<ILogger>();
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
        }

        protected override void OnStart()
        {
            // Handlers are attached here and detached in OnStop in matching pairs, so each start
            // and stop cycle leaves one subscription per handler. Both back-to-team-name buttons
            // share one handler, and each provider's small button and its cloud-only panel share
            // the same click handler.
            base.OnStart();
            _inputTeamName.EditorAction += InputTeamName_EditorAction;
            _buttonSignIn.Click += OnSignInButtonClicked;
            _buttonSignInGoogle.Click += ButtonSignInGoogle_Click;
            _buttonSignInMicrosoft.Click += ButtonSignInMicrosoft_Click;
            _buttonSignInAuth0.Click += ButtonSignInAuth0_Click;
            _buttonBackToTeamNameScreen.Click += ButtonBackToTeamNameScreen_Click;
            _buttonCloudOnlyBackToTeamNameScreen.Click += ButtonBackToTeamNameScreen_Click;
            _buttonBackToWelcomeScreen.Click += ButtonBackToWelcomeScreen_Click;
            _layoutCloudOnlySignInGoogle.Click += ButtonSignInGoogle_Click;
            _layoutCloudOnlySignInMicrosoft.Click += ButtonSignInMicrosoft_Click;
            _layoutCloudOnlySignInAuth0.Click += ButtonSignInAuth0_Click;
            _imageLogo.Click += ImageLogo_Click;

            // If we are still holding onto an open auth0 instance, but it is in process of logging in, refresh the UI state to match this happening
            if (_auth0Client != null && _isLoggingIn)
                RunOnUiThread(() => UpdateViewForSigningInState(false));
        }

        protected override void OnStop()
        {
            // Must mirror OnStart exactly. A handler added there but not removed here would fire
            // twice after the next restart.
            base.OnStop();
            _inputTeamName.EditorAction -= InputTeamName_EditorAction;
            _buttonSignIn.Click -= OnSignInButtonClicked;
            _buttonSignInGoogle.Click -= ButtonSignInGoogle_Click;
            _buttonSignInMicrosoft.Click -= ButtonSignInMicrosoft_Click;
            _buttonSignInAuth0.Click -= ButtonSignInAuth0_Click;
            _buttonBackToTeamNameScreen.Click -= ButtonBackToTeamNameScreen_Click;
            _buttonCloudOnlyBackToTeamNameScreen.Click -= ButtonBackToTeamNameScreen_Click;
            _buttonBackToWelcomeScreen.Click -= ButtonBackToWelcomeScreen_Click;
            _layoutCloudOnlySignInGoogle.Click -= ButtonSignInGoogle_Click;
            _layoutCloudOnlySignInMicrosoft.Click -= ButtonSignInMicrosoft_Click;
            _layoutCloudOnlySignInAuth0.Click -= ButtonSignInAuth0_Click;
            _imageLogo.Click -= ImageLogo_Click;
        }

        protected override void OnPause()
        {
            base.OnPause();

            // A connected Google client is torn down whenever the activity pauses, and launching
            // the Google sign-in activity over this one pauses it. The result handler therefore
            // has to cope with _googleApiClient already being null.
            if (_googleApiClient?.IsConnected == true)
            {
                _googleApiClient.StopAutoManage(this);
                _googleApiClient.Disconnect();
                _googleApiClient.Dispose();
                _googleApiClient = null;
            }

            this.HideSoftKeyboard();
        }

        protected override void OnNewIntent(Intent intent)
        {
            // TryCreate leaves uri null when the data string can't be parsed, including a null
            // string, and the guard then drops the intent. Only a redirect whose host equals the
            // view model's Auth0 domain and whose path is /android/<package name>/callback reaches
            // base and is forwarded as its raw string to ActivityMediator.Instance. Any other
            // intent returns without calling base.
            Uri.TryCreate(intent.DataString, UriKind.RelativeOrAbsolute, out Uri uri);
            if (uri == null || uri.Host != ViewModel.Auth0Domain || uri.LocalPath != $"/android/{ApplicationInfo.PackageName}/callback")
                return;

            base.OnNewIntent(intent);
            ActivityMediator.Instance.Send(intent.DataString);
        }

        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Only the storage permission request is handled here. When every result is granted,
            // SignIn runs; otherwise a permission-required alert is shown. LINQ All returns true
            // for an empty array, so an empty grantResults, which Android can deliver when the
            // request is interrupted, also goes on to SignIn.
            if (requestCode == PermissionsRequestForReadWriteExternalStorage)
            {
                if (grantResults.All(x => x == Android.Content.PM.Permission.Granted))
                    await SignIn();
                else
                    global::Presentation.Droid.Alerts.PermissionsRequiredAlert.ShowPermissionRequiredAlert(
                        this, 
                        GenericStrings.PermissionRequiredAlertTitle,
                        Core.LocalizationStrings.Login.Login.StoragePermissionDeniedAlertText, 
                        GenericStrings.PermissionRequiredAlertSettingsButton, 
                        GenericStrings.Cancel);
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        // Starts LandingActivity whatever T and navigationObject are. Finish then removes the
        // login screen from the back stack, so back from the landing screen does not return here.
        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            var intent = new Intent(this, typeof(LandingActivity));
            StartActivity(intent);
            Finish();
        }

        public void ShowAlert(int id)
        {
            // Messages that arrive once the activity is finishing are dropped, because a dialog
            // can't attach to a finishing activity's window.
            if(IsFinishing)
                return;

            // The three *_UNFILLED identifiers only tint the matching input red and show no
            // dialog. Every other identifier opens a non-cancelable alert with a localized title
            // and message, and any identifier not listed falls to the generic sign-in failure
            // alert.
            switch (id)
            {
                case LoginViewMessageIdentifiers.TEAM_NAME_FIELD_UNFILLED:
                    ViewCompat.SetBackgroundTintList(_inputTeamName, ContextCompat.GetColorStateList(this, Resource.Color.error_red));
                    break;
                case LoginViewMessageIdentifiers.USERNAME_FIELD_UNFILLED:
                    ViewCompat.SetBackgroundTintList(_inputUsername, ContextCompat.GetColorStateList(this, Resource.Color.error_red));
                    break;
                case LoginViewMessageIdentifiers.PASSWORD_FIELD_UNFILLED:
                    ViewCompat.SetBackgroundTintList(_inputPassword, ContextCompat.GetColorStateList(this, Resource.Color.error_red));
                    break;
                case LoginViewMessageIdentifiers.TEAM_NAME_INVALID:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.IncorrectDetails, 
                        Core.LocalizationStrings.Login.Login.IncorrectTeamNameMessage, 
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.TEAM_NAME_URL_INVALID:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.IncorrectDetails, 
                        Core.LocalizationStrings.Login.Login.InvalidTeamNameURLMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                // Both identifiers lead to the same incorrect-details alert.
                case LoginViewMessageIdentifiers.LOCAL_INVALID_USER_AUTHENTICATION:
                case LoginViewMessageIdentifiers.USER_AUTHENTICATION_UNSUCCESSFUL:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.IncorrectDetails, 
                        Core.LocalizationStrings.Login.Login.IncorrectDetailsMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.EXTERNAL_USER_AUTHENTICATION_UNSUCCESSFUL:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.LoginFailureTitle, 
                        Core.LocalizationStrings.Login.Login.ExternalAccountAuthFailedMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.REQUEST_TO_AUTHENTICATION_API_FAILED:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.ConnectionError, 
                        Core.LocalizationStrings.Login.Login.NetworkFailure,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.NO_INTERNET_AVAILABLE_TO_DEVICE:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.NoConnectionTitle, 
                        Core.LocalizationStrings.Login.Login.NoInternetConnectionMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.NO_NETWORK_AVAILABLE_TO_DEVICE:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.NoConnectionTitle, 
                        Core.LocalizationStrings.Login.Login.NoNetworkConnectionMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.ACCOUNT_LOCKED:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.AccountLockedTitle,
                        Core.LocalizationStrings.Login.Login.AccountLockedMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.REQUEST_TO_AUTHENTICATION_API_TIMEOUT:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.LoginTimeoutTitle,
                        Core.LocalizationStrings.Login.Login.LoginTimeoutMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.USERNAME_PASSWORD_MISSING_SETTINGS_CONFIGURATION:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.TeamSettingsNoUsernamePasswordLoginTitle,
                        Core.LocalizationStrings.Login.Login.TeamSettingsNoUsernamePasswordLoginMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.TEAM_NOT_ENABLED:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.InvalidTeamTitle,
                        Core.LocalizationStrings.Login.Login.InvalidTeamMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.EXTERNAL_USER_UNKNOWN:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.UnlinkedExternalUserTitle,
                        Core.LocalizationStrings.Login.Login.UnlinkedExternalUserMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.TEAM_REQUEST_TIMEOUT:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.TeamRequestTimeoutTitle,
                        Core.LocalizationStrings.Login.Login.TeamRequestTimeoutMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                case LoginViewMessageIdentifiers.DEVICE_REGISTRATION_FAILURE_NO_EXECUTE_PERMISSION:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.NoExecutePermissionTitle,
                        Core.LocalizationStrings.Login.Login.NoExecutePermissionMessage,
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
                default:
                    ShowAlert(
                        Core.LocalizationStrings.Login.Login.LoginFailureTitle, 
                        Core.LocalizationStrings.Login.Login.SignInFailedMessage, 
                        Core.LocalizationStrings.Login.Login.Ok);
                    break;
            }
        }

        // Google Play services connection failures, reported here through EnableAutoManage, show
        // the same alert as a failed authentication API request.
        public void OnConnectionFailed(ConnectionResult result)
        {
            ShowAlert(LoginViewMessageIdentifiers.REQUEST_TO_AUTHENTICATION_API_FAILED);
        }

        // Registered only on the password field. Done or Go takes the same path as tapping the
        // sign-in button, including the storage permission check. Returning true consumes the
        // action so the keyboard does nothing further with it; any other action is left to the
        // system.
        public bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e)
        {
            var handled = false;

            if (actionId == ImeAction.Done || actionId == ImeAction.Go)
            {
                OnSignInButtonClicked(null, null);
                handled = true;
            }

            return handled;
        }

        public void OnGlobalLayout()
        {
            var r = new Android.Graphics.Rect();
            _loginOuterLayout.GetWindowVisibleDisplayFrame(r);
        }

        // Results for the Google request code are turned into a GoogleSignInResult and handled
        // here. Every other result goes to the base class and then to MSAL's
        // AuthenticationContinuationHelper, which lets the interactive Microsoft token request
        // awaited in ButtonSignInMicrosoft_Click complete.
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
        {
            if (requestCode == RequestCodeGoogleSignin)
            {
                var result = Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                await HandleGoogleSignInResult(result);
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
                AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
            }
        }

        // Only IsBusy is observed. The sign-in button is disabled while the view model is busy, so
        // repeated taps on it can't start overlapping requests. Changes that arrive after the
        // activity starts finishing are ignored.
        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsFinishing)
                return;

            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsBusy):
                    _buttonSignIn.Enabled = !ViewModel.IsBusy;
                    break;
            }
        }

        // Fills labels and hints from the localized strings. The Auth0 labels are not set here
        // because they depend on the provider name; UpdateViewForSigningInState(false) sets them.
        private void SetText()
        {
            _buttonSignIn.Text = Core.LocalizationStrings.Login.Login.SignIn;
            FindViewById<TextView>(Resource.Id.Text_TeamNamePrompt).Text = Core.LocalizationStrings.Login.Login.EnterTeamNamePrompt;
            _labelUsernamePasswordPrompt.Text = Core.LocalizationStrings.Login.Login.UsernamePasswordPrompt;
            FindViewById<TextView>(Resource.Id.Text_ExternalLoginOrDivider).Text = Core.LocalizationStrings.Login.Login.AlternativeLoginDividerText;
            _inputUsername.Hint = Core.LocalizationStrings.Login.Login.LoginUsernameEditTextHint;
            _inputPassword.Hint = Core.LocalizationStrings.Login.Login.LoginPasswordEditTextHint;
            _inputTeamName.Hint = Core.LocalizationStrings.Login.Login.LoginServerEditTextHint;
            _labelCloudOnlySignInGoogle.Text = Core.LocalizationStrings.Login.Login.SignInWithGoogle;
            _labelCloudOnlySignInMicrosoft.Text = Core.LocalizationStrings.Login.Login.SignInWithMicrosoft;
        }

        // Same step as back from the team-name page: cancel the view model request, then return to
        // the splash logo.
        private void ButtonBackToWelcomeScreen_Click(object sender, EventArgs e)
        {
            ViewModel.CancelCurrentRequest();
            ShowSplashLogo();
        }

        // Same step as back from the credentials page.
        private void ButtonBackToTeamNameScreen_Click(object sender, EventArgs e)
        {
            ViewModel.CancelCurrentRequest();
            ShowTeamNameFields();
        }

        // The team-name keyboard's Go or Done calls SignIn directly, skipping the storage
        // permission check that the sign-in button and the password keyboard go through.
        private async void InputTeamName_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Go || e.ActionId == ImeAction.Done)
                await SignIn();
        }

        private async void OnSignInButtonClicked(object sender, EventArgs e)
        {
            await RequestReadExternalStoragePermission();
        }

        // SignIn runs at once only when both read and write storage are already granted. Otherwise
        // both permissions are requested together, and SignIn resumes from
        // OnRequestPermissionsResult once the user answers. The returned task completes as soon as
        // the request is issued, without waiting for that answer.
        private async Task RequestReadExternalStoragePermission()
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted ||
                ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this,
                    new[]
                    {
                        Android.Manifest.Permission.ReadExternalStorage,
                        Android.Manifest.Permission.WriteExternalStorage
                    },
                    PermissionsRequestForReadWriteExternalStorage);
            }
            else
                await SignIn();
        }
        
        // Asks Google for an ID token issued to the view model's server client ID, plus the
        // account's email. A non-empty hostedDomain limits account choice to that domain, and null
        // or empty leaves it open. EnableAutoManage ties the connection to this activity's
        // lifecycle and routes connection failures to OnConnectionFailed.
        private GoogleApiClient CreateGoogleApiClient(string hostedDomain)
        {
            Android.Gms.Auth.Api.SignIn.GoogleSignInOptions.Builder signInOptionsBuilder =
                new Android.Gms.Auth.Api.SignIn.GoogleSignInOptions.Builder(Android.Gms.Auth.Api.SignIn.GoogleSignInOptions.DefaultSignIn)
                    .RequestIdToken(ViewModel.GoogleServerClientId)
                    .RequestEmail();

            if (!string.IsNullOrEmpty(hostedDomain))
                signInOptionsBuilder.SetHostedDomain(hostedDomain);

            var gso = signInOptionsBuilder.Build();

            return new GoogleApiClient.Builder(this)
                .EnableAutoManage(this, this)
                .AddApi(Android.Gms.Auth.Api.Auth.GOOGLE_SIGN_IN_API, gso)
                .Build();
        }

        // Reached from OnActivityResult. A successful result's ID token goes to the view model,
        // and a failed Google result or a non-successful login response unlocks the form.
        // Afterwards the account is signed out if the client is still connected, and the client is
        // disposed and cleared in every case, so the next tap starts from a fresh client.
        internal async Task HandleGoogleSignInResult(Android.Gms.Auth.Api.SignIn.GoogleSignInResult result)
        {
            _buttonSignIn.Enabled = true;
            
            if (result.IsSuccess)
            {
                if (await ViewModel.HandleSignInWithExternalOAuthToken(OAuthProvider.GoogleOAuthProvider, result.SignInAccount.IdToken) == LoginResponse.Successful)
                    _logger.Debug("Logged in");
                else
                {
                    _googleApiClient?.StopAutoManage(this);
                    UpdateViewForSigningInState(false);
                }

                // Once OnPause has released the client, this check fails and only a warning is
                // logged.
                if (_googleApiClient?.IsConnected == true)
                {
                    await Android.Gms.Auth.Api.Auth.GoogleSignInApi.SignOut(_googleApiClient);
                }
                else
                    _logger.Warn("Client was not disconnected from google");
            }
            else
            {
                // As in the success branch, the client may already have been released.
                _googleApiClient?.StopAutoManage(this);
                UpdateViewForSigningInState(false);
            }

            if (_googleApiClient != null)
            {
                _googleApiClient.Dispose();
                _googleApiClient = null;
            }
            
            Android.Gms.Auth.Api.Auth.GoogleSignInApi?.Dispose();
        }

        // Results come from ButtonSignInMicrosoft_Click. A null ID token, or a login response
        // other than Successful, unlocks the form; on success the form stays locked. The MSAL
        // client is cleared either way.
        internal async Task HandleMicrosoftSignInResult(AuthenticationResult result)
        {
            _buttonSignIn.Enabled = true;

            if (result.IdToken != null)
            {
                _logger.Debug("Logging in with AzureAD token");
                if (await ViewModel.HandleSignInWithExternalOAuthToken(OAuthProvider.MicrosoftOAuthProvider, result.IdToken) == LoginResponse.Successful)
                    _logger.Debug("Logged in");
                else
                    UpdateViewForSigningInState(false);
            }
            else
                UpdateViewForSigningInState(false);

            _publicClientApplication = null;
        }

        // Unlike the other providers, a non-successful login response that still had a token does
        // not unlock the form here. The finally block in ButtonSignInAuth0_Click does that after
        // this returns.
        internal async Task HandleAuth0SignInResult(IdentityModel.OidcClient.LoginResult result)
        {
            _buttonSignIn.Enabled = true;

            if (!string.IsNullOrEmpty(result.IdentityToken))
            {
                _logger.Debug("Logging in with Auth0 token");
                if (await ViewModel.HandleSignInWithExternalOAuthToken(OAuthProvider.Auth0OAuthProvider, result.IdentityToken) == LoginResponse.Successful)
                    _logger.Debug("Logged in");
            }
            else
                UpdateViewForSigningInState(false);

            _auth0Client = null;
        }

        // With true, the method hides the sign-in button, disables every input and provider entry
        // point, hides the cloud-only panels, starts the spinner and resets error tints. With
        // false, it rebuilds visibility from the view model. For example, with AllowLocalSignIn
        // false and only AllowGoogleSignIn true, the credentials page shows no sign-in button and
        // only the Google cloud-only panel, while on the team-name page the sign-in button stays
        // visible as Continue.
        private void UpdateViewForSigningInState(bool inProgress)
        {
            if (inProgress)
            {
                this.HideSoftKeyboard();

                _inputTeamName.Enabled = false;
                _inputUsername.Enabled = false;
                _inputPassword.Enabled = false;
                _layoutProgress.Visibility = ViewStates.Visible;
                _buttonSignIn.Visibility = ViewStates.Gone;
                _buttonSignInGoogle.Enabled = false;
                _buttonSignInMicrosoft.Enabled = false;
                _buttonSignInAuth0.Enabled = false;
                _layoutCloudOnlySignInGoogle.Enabled = false;
                _layoutCloudOnlySignInMicrosoft.Enabled = false;
                _layoutCloudOnlySignInAuth0.Enabled = false;
                _layoutCloudOnlySignInGoogle.Visibility = ViewStates.Gone;
                _layoutCloudOnlySignInMicrosoft.Visibility = ViewStates.Gone;
                _layoutCloudOnlySignInAuth0.Visibility = ViewStates.Gone;

                var spinAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.spin_indefinitely);
                _imageProgressIndicator.StartAnimation(spinAnimation);
                // Resetting the tint clears any red error tint from a previous attempt, so the
                // fields look neutral while a request runs.
                ViewCompat.SetBackgroundTintList(_inputUsername, ContextCompat.GetColorStateList(this, Resource.Color.tabtextcolor));
                ViewCompat.SetBackgroundTintList(_inputPassword, ContextCompat.GetColorStateList(this, Resource.Color.tabtextcolor));
                ViewCompat.SetBackgroundTintList(_inputTeamName, ContextCompat.GetColorStateList(this, Resource.Color.tabtextcolor));
            }
            else
            {
                _imageProgressIndicator.ClearAnimation();
                _layoutProgress.Visibility = ViewStates.Gone;
                _buttonSignIn.Visibility = ViewModel.AllowLocalSignIn || _currentPage == CurrentPage.TeamName ? ViewStates.Visible : ViewStates.Gone;
                _buttonSignInGoogle.Enabled = true;
                _buttonSignInMicrosoft.Enabled = true;
                _buttonSignInAuth0.Enabled = true;
                _layoutCloudOnlySignInGoogle.Enabled = true;
                _layoutCloudOnlySignInMicrosoft.Enabled = true;
                _layoutCloudOnlySignInAuth0.Enabled = true;
                _layoutCloudOnlySignInGoogle.Visibility = !ViewModel.AllowLocalSignIn && ViewModel.AllowGoogleSignIn ? ViewStates.Visible : ViewStates.Gone;
                _layoutCloudOnlySignInMicrosoft.Visibility = !ViewModel.AllowLocalSignIn && ViewModel.AllowMicrosoftSignIn ? ViewStates.Visible : ViewStates.Gone;
                _layoutCloudOnlySignInAuth0.Visibility = !ViewModel.AllowLocalSignIn && ViewModel.AllowAuth0SignIn ? ViewStates.Visible : ViewStates.Gone;
                _inputTeamName.Enabled = true;
                _inputUsername.Enabled = true;
                _inputPassword.Enabled = true;
                // The localized Auth0 label is a format string filled with the view model's
                // provider name. It is applied to both Auth0 entry points.
                var text = string.Format(Core.LocalizationStrings.Login.Login.SignInWithAuth0, ViewModel.Auth0ProviderName);
                _buttonSignInAuth0.Text = text;
                _labelCloudOnlySignInAuth0.Text = text;
            }
        }

        // Locks the form before any client work. The account picker's result comes back in
        // OnActivityResult under RequestCodeGoogleSignin.
        private async void ButtonSignInGoogle_Click(object sender, EventArgs e)
        {
            UpdateViewForSigningInState(true);

            // Sign out in the event that an account was already selected to force the account selection dialog to open each time
            if (_googleApiClient != null)
                await Android.Gms.Auth.Api.Auth.GoogleSignInApi.SignOut(_googleApiClient);

            // A new client is built on every tap, so the hosted-domain restriction follows the
            // view model's current value.
            _googleApiClient = CreateGoogleApiClient(ViewModel.RestrictGoogleSignInToHostedDomain);

            var intent = Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInIntent(_googleApiClient);
            StartActivityForResult(intent, RequestCodeGoogleSignin);
        }

        // The MSAL client is rebuilt on each tap from the view model's client ID, redirect URI and
        // optional tenant. Without a custom tenant, the builder's default is kept. A cancelled
        // interactive request surfaces as an exception, which the catch below logs before
        // unlocking the form.
        private async void ButtonSignInMicrosoft_Click(object sender, EventArgs e)
        {
            UpdateViewForSigningInState(true);
            
            var builder = PublicClientApplicationBuilder.Create(ViewModel.MicrosoftClientId)
                .WithRedirectUri(ViewModel.MicrosoftRedirectUrl);

            if (!string.IsNullOrEmpty(ViewModel.CustomAzureTenant))
                builder.WithTenantId(ViewModel.CustomAzureTenant);
                      
            _publicClientApplication = builder.Build();

            try
            {
                var authResult = await _publicClientApplication.AcquireTokenInteractive(ViewModel.MicrosoftScopes)
                    .WithParentActivityOrWindow(this)
                    .ExecuteAsync();

                await HandleMicrosoftSignInResult(authResult);
            }
            catch (Exception ex)
            {
                _logger.Debug("Login was cancelled or aborted with exception", ex);
                UpdateViewForSigningInState(false);
            }
        }

        // Builds an Auth0 client for the view model's domain and client ID, using the same
        // redirect URI for login and logout. LoginAsync opens the browser, and the redirect
        // reaches this activity through OnNewIntent. _isLoggingIn brackets the await so OnStart
        // can tell a login is pending. Whatever the outcome, the finally block unlocks the form.
        private async void ButtonSignInAuth0_Click(object sender, EventArgs e)
        {
            UpdateViewForSigningInState(true);

            var redirectUri = ViewModel.GetAuth0RedirectUri(ApplicationInfo.PackageName, "android", false);
            var auth0Opts = new Auth0ClientOptions
            {
                Domain = ViewModel.Auth0Domain,
                ClientId = ViewModel.Auth0ClientId,
                RedirectUri = redirectUri,
                PostLogoutRedirectUri = redirectUri,
                EnableTelemetry = false
            };

            _auth0Client = new Auth0Client(auth0Opts);

            try
            {
                _isLoggingIn = true;
                var result = await _auth0Client.LoginAsync(extraParameters: ViewModel.Auth0Extras);
                // Re-locks the form while the returned token is passed to the view model. The
                // finally block unlocks it once that completes or fails.
                UpdateViewForSigningInState(true);
                _isLoggingIn = false;
                if (!result.IsError)
                {
                    await HandleAuth0SignInResult(result);
                    return;
                }
                
                // The exact error text "Invalid state." ends the attempt quietly, with no log, no
                // alert and no clearing of the client. Every other error is logged, the client is
                // dropped and an alert is shown through ShowAlert(int).
                if (result.Error != "Invalid state.")
                {
                    _logger.Debug("Login failed with message", result.Error);
                    _auth0Client = null;
                    ShowAlert(601);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("Login was cancelled or aborted with exception", ex);
            }
            finally
            {
                UpdateViewForSigningInState(false);
            }
        }

        // The first tap of a series starts the timer. Reaching the target stops the timer, resets
        // the count and opens the server URL dialog.
        private void ImageLogo_Click(object sender, EventArgs e)
        {
            if (_logoClickCounter == 0)
                StartLogoClickTimer();

            _logoClickCounter++;

            if (_logoClickCounter == LogoClickTarget)
            {
                StopLogoClickTimer();
                ShowServerUrlDialog();
            }
        }

        private void InputServerUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateServerUrl();
        }

        // Save is enabled only when the text is a well-formed absolute URI. A value without a
        // scheme, such as a bare host name, counts as relative and keeps Save disabled.
        private void ValidateServerUrl()
        {
            var isValid = Uri.IsWellFormedUriString(_inputServerUrl.Text, UriKind.Absolute);
            _buttonServerUrlSave.Enabled = isValid;
        }

        private void LogoClickTimerElapsed(object sender, ElapsedEventArgs e)
        {
            StopLogoClickTimer();
        }

        // A fresh timer is created for each tap series, and its first Elapsed event ends the
        // series through StopLogoClickTimer.
        private void StartLogoClickTimer()
        {
            _logoClickTimer = new Timer
            {
                Interval = LogoClickTimeoutMs,
                Enabled = true
            };
            _logoClickTimer.Elapsed += LogoClickTimerElapsed;
            _logoClickTimer.Start();
        }

        // Called on timeout or when the target is reached. It resets the count and detaches the
        // handler before disposing, so the next tap starts a new series with a new timer.
        private void StopLogoClickTimer()
        {
            _logoClickCounter = 0;
            _logoClickTimer.Elapsed -= LogoClickTimerElapsed;
            _logoClickTimer.Stop();
            _logoClickTimer.Dispose();
        }

        // Advances the page flow. On the splash page it only reveals the team-name page. On the
        // team-name page, a blank or whitespace name is tinted red without a request; otherwise
        // the trimmed name goes to the view model. Proceed moves to credentials,
        // TeamInvalidOrNotEnabled tints the field, and any other response leaves the page as it
        // is. On the credentials page, the username is trimmed but the password is sent as typed.
        private async Task SignIn()
        {
            if (_currentPage == CurrentPage.Splash)
            {
                ShowTeamNameFields();
            }
            else if (_currentPage == CurrentPage.TeamName)
            {
                if (string.IsNullOrWhiteSpace(_inputTeamName.Text))
                {
                    ViewCompat.SetBackgroundTintList(_inputTeamName, ContextCompat.GetColorStateList(this, Resource.Color.error_red));
                    return;
                }
                UpdateViewForSigningInState(true);
                var teamNameVerificationResult = await ViewModel.HandleTeamNameEntry(_inputTeamName.Text.Trim());
                UpdateViewForSigningInState(false);

                switch (teamNameVerificationResult)
                {
                    case HandleTeamNameEntryResponse.Proceed:
                        ShowSignInFields();
                        break;
                    case HandleTeamNameEntryResponse.TeamInvalidOrNotEnabled:
                        ViewCompat.SetBackgroundTintList(_inputTeamName, ContextCompat.GetColorStateList(this, Resource.Color.error_red));
                        break;
                }
            }
            else
            {
                UpdateViewForSigningInState(true);
                if (await ViewModel.HandleSignInWithUsernamePassword(_inputUsername.Text.Trim(), _inputPassword.Text) == LoginResponse.Successful)
                    _logger.Debug("Logged in");
                else
                {
                    // A failed login clears the password, so the user retypes it before the next
                    // attempt.
                    _inputPassword.Text = string.Empty;
                    UpdateViewForSigningInState(false);
                }
            }
        }

        // Moves to the credentials page, choosing between the full local form and the cloud-only
        // panel according to AllowLocalSignIn. The small provider buttons follow their own Allow
        // flags, and the divider shows when at least one external provider is allowed. The
        // password is cleared and neutral tints restored on every entry.
        private void ShowSignInFields()
        {
            _currentPage = CurrentPage.Credentials;

            this.HideSoftKeyboard();

            _layoutSignInFields.Visibility = ViewModel.AllowLocalSignIn ? ViewStates.Visible : ViewStates.Gone;
            _layoutCloudOnlySignInFields.Visibility = ViewModel.AllowLocalSignIn ? ViewStates.Gone : ViewStates.Visible;
            _buttonSignInGoogle.Visibility = !ViewModel.AllowGoogleSignIn ? ViewStates.Gone : ViewStates.Visible;
            _buttonSignInMicrosoft.Visibility = !ViewModel.AllowMicrosoftSignIn ? ViewStates.Gone : ViewStates.Visible;
            _buttonSignInAuth0.Visibility = !ViewModel.AllowAuth0SignIn ? ViewStates.Gone : ViewStates.Visible;
            _layoutAlternativeLoginsDivider.Visibility = !ViewModel.AllowGoogleSignIn && !ViewModel.AllowMicrosoftSignIn && !ViewModel.AllowAuth0SignIn ? ViewStates.Gone : ViewStates.Visible;
            _layoutCloudOnlySignInGoogle.Visibility = ViewModel.AllowLocalSignIn || !ViewModel.AllowGoogleSignIn ? ViewStates.Gone : ViewStates.Visible;
            _layoutCloudOnlySignInMicrosoft.Visibility = ViewModel.AllowLocalSignIn || !ViewModel.AllowMicrosoftSignIn ? ViewStates.Gone : ViewStates.Visible;
            _layoutCloudOnlySignInAuth0.Visibility = ViewModel.AllowLocalSignIn || !ViewModel.AllowAuth0SignIn ? ViewStates.Gone : ViewStates.Visible;
            _buttonSignIn.Visibility = !ViewModel.AllowLocalSignIn ? ViewStates.Gone : ViewStates.Visible;

            _layoutTeamNameFields.Visibility = ViewStates.Gone;

            _buttonSignIn.Text = Core.LocalizationStrings.Login.Login.SignIn;
            ViewCompat.SetBackgroundTintList(_inputUsername, ContextCompat.GetColorStateList(this, Resource.Color.tabtextcolor));
            ViewCompat.SetBackgroundTintList(_inputPassword, ContextCompat.GetColorStateList(this, Resource.Color.tabtextcolor));
            _inputPassword.Text = string.Empty;
            var animation = AnimationUtils.LoadAnimation(this, Resource.Animation.expand);
            
            if (ViewModel.AllowLocalSignIn)
            {
                // Only the local form gets a SignInAnimationListener, given the username field and
                // the sign-in button. The cloud-only panel animates without one.
                animation.SetAnimationListener(new SignInAnimationListener(this, _inputUsername, _buttonSignIn));
                _layoutSignInFields.StartAnimation(animation);
            }
            else
                _layoutCloudOnlySignInFields.StartAnimation(animation);
        }

        // Moves to the team-name page. It hides both sign-in layouts and the logo and relabels the
        // shared sign-in button as Continue. With skipAnimation true, the team-name layout's
        // visibility is left unchanged.
        private void ShowTeamNameFields(bool skipAnimation = false)
        {
            _currentPage = CurrentPage.TeamName;

            this.HideSoftKeyboard();

            _layoutSignInFields.Visibility = ViewStates.Gone;
            _layoutCloudOnlySignInFields.Visibility = ViewStates.Gone;
            _imageLogo.Visibility = ViewStates.Gone;
            _buttonSignIn.Text = Core.LocalizationStrings.Login.Login.Continue;
            _buttonSignIn.Visibility = ViewStates.Visible;
            ViewCompat.SetBackgroundTintList(_inputTeamName, ContextCompat.GetColorStateList(this, Resource.Color.tabtextcolor));

            if (!skipAnimation)
            {
                var animation = AnimationUtils.LoadAnimation(this, Resource.Animation.expand);
                animation.SetAnimationListener(new SignInAnimationListener(this, _inputTeamName, _buttonSignIn));
                _layoutTeamNameFields.Visibility = ViewStates.Visible;
                _layoutTeamNameFields.StartAnimation(animation);
            }
        }

        // Restores the logo and the button's Sign In label. The credential layouts are left as
        // they are.
        private void ShowSplashLogo()
        {
            _currentPage = CurrentPage.Splash;

            this.HideSoftKeyboard();

            _layoutTeamNameFields.Visibility = ViewStates.Gone;
            _imageLogo.Visibility = ViewStates.Visible;
            _buttonSignIn.Text = Core.LocalizationStrings.Login.Login.SignIn;     
        }

        // Builds a non-cancelable alert with a single button whose click handler does nothing, so
        // tapping it just closes the dialog. The builder is disposed once the dialog has been
        // created and shown.
        private void ShowAlert(string title, string message, string positiveButtonText)
        {
            using (var dlgAlert = new AlertDialog.Builder(this))
            {
                dlgAlert.SetTitle(title);
                dlgAlert.SetMessage(message);
                dlgAlert.SetPositiveButton(positiveButtonText, (sender, e) => { });
                dlgAlert.SetCancelable(false);
                dlgAlert.Create().Show();
            }
        }

        // The buttons get null handlers here and are hooked up after Show, because GetButton
        // returns them only once the dialog is shown. Direct Click handlers also stop the dialog
        // from closing on its own, so each handler closes it through DismissServerUrlDialog. Reset
        // sits in the positive slot and Save in the negative slot.
        private void ShowServerUrlDialog()
        {
            using (var dlgAlert = new AlertDialog.Builder(this))
            {
                dlgAlert.SetTitle(Core.LocalizationStrings.Login.Login.ServerUrlDialogTitle);
                dlgAlert.SetMessage(Core.LocalizationStrings.Login.Login.ServerUrlDialogMessage);
                dlgAlert.SetCancelable(true);
                var view = LayoutInflater.Inflate(WorkfloPlus.Droid.Resource.Layout.ServerURLDialog, null);
                _inputServerUrl = view.FindViewById<EditText>(WorkfloPlus.Droid.Resource.Id.Input_ServerUrl);
                _inputServerUrl.TextChanged += InputServerUrl_TextChanged;
                _inputServerUrl.Hint = ViewModel.DefaultAuthenticationApiBaseUrl;
                dlgAlert.SetView(view);
                dlgAlert.SetOnItemSelectedListener(null);
                dlgAlert.SetPositiveButton(GenericStrings.Reset, (EventHandler<DialogClickEventArgs>)null);
                dlgAlert.SetNegativeButton(GenericStrings.Save, (EventHandler<DialogClickEventArgs>)null);
                dlgAlert.SetNeutralButton(GenericStrings.Cancel, (EventHandler<DialogClickEventArgs>)null);
                _alertServerUrlDialog = dlgAlert.Create();
            }

            _alertServerUrlDialog.Show();

            _buttonServerUrlReset = _alertServerUrlDialog.GetButton((int)DialogButtonType.Positive);
            _buttonServerUrlSave = _alertServerUrlDialog.GetButton((int)DialogButtonType.Negative);
            _buttonServerUrlCancel = _alertServerUrlDialog.GetButton((int)DialogButtonType.Neutral);
            _buttonServerUrlReset.Click += ButtonServerUrlReset_Click;
            _buttonServerUrlSave.Click += ButtonServerUrlSave_Click;
            _buttonServerUrlCancel.Click += ButtonServerUrlCancel_Click;
            // Loading the stored override after the Save button is fetched and TextChanged is
            // attached runs ValidateServerUrl. Save therefore starts enabled or disabled to match
            // the loaded value.
            _inputServerUrl.Text = ViewModel.GetServerUrlOverride();
        }

        private void ButtonServerUrlReset_Click(object sender, EventArgs e)
        {
            // Clears the override, closes the dialog and confirms with a toast.
            ViewModel.ResetServerUrlOverride();
            DismissServerUrlDialog();
            ShowToastNotification(Core.LocalizationStrings.Login.Login.ServerUrlReset);
        }

        private void ButtonServerUrlSave_Click(object sender, EventArgs e)
        {
            // Stores the text as typed; the Save button is enabled only while ValidateServerUrl
            // accepts it.
            ViewModel.SetServerUrlOverride(_inputServerUrl.Text);
            DismissServerUrlDialog();
            ShowToastNotification(Core.LocalizationStrings.Login.Login.ServerUrlSaved);
        }

        private void ButtonServerUrlCancel_Click(object sender, EventArgs e)
        {
            DismissServerUrlDialog();
        }

        // Detaches every handler ShowServerUrlDialog attached before dismissing, because each
        // opening attaches a new set to new views.
        private void DismissServerUrlDialog()
        {
            _inputServerUrl.TextChanged -= InputServerUrl_TextChanged;
            _buttonServerUrlReset.Click -= ButtonServerUrlReset_Click;
            _buttonServerUrlSave.Click -= ButtonServerUrlSave_Click;
            _buttonServerUrlCancel.Click -= ButtonServerUrlCancel_Click;
            _alertServerUrlDialog.Dismiss();
        }

        // Besides the toast, clears the input's focus, hides the dialog and hides the keyboard. It
        // depends on the dialog fields from ShowServerUrlDialog, so it must only run after that
        // method has set them.
        private void ShowToastNotification(string message)
        {
            Toast.MakeText(this, message, ToastLength.Long).Show();
            _inputServerUrl.ClearFocus();
            _alertServerUrlDialog.Hide();
            this.HideSoftKeyboard();
        }
    }
}
