/*
 * Provides the shared base for activities that each own one view model of type T. The view model
 * is resolved lazily from the app container and disposed when the activity is destroyed. OnCreate
 * checks storage permissions and subscribes to view-model property changes. SetupToolbar fills in
 * the toolbar labels and wires the dashboard button, and its click handler is attached and
 * detached in OnStart and OnStop. Between OnResume and OnPause the activity listens for
 * auto-signout warnings. Any user interaction resets the view model's inactivity timers.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Content.PM;
using ZXing.Mobile;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.JobComplete;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Realwear.Activities.InJob;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkfloPlus.Realwear.Activities
{
    public class BaseActivity<T> : AppCompatActivity where T : BaseViewModel
    {
        /// <summary>
        /// Backing field for ViewModel; it stays null until first access, so subclasses should read
        /// the property rather than this field.
        /// </summary>
        private T _viewModel;

        /// <summary>
        /// Set only by SetupToolbar; stays null in activities that never call it, which is why
        /// OnStart and OnStop test it before wiring the click handler.
        /// </summary>
        private Button _buttonDashboard;

        private ILogger _logger;

        private IEventMessenger _eventMessenger;

        /// <summary>
        /// Active only between OnResume and OnPause, so a warning is delivered only to the activity
        /// currently in the foreground.
        /// </summary>
        private ISubscription<AutoSignoutWarningMessage> _autoSignoutWarningMessageSubscription;

        private const string ActionUpdateHelp = "com.realwear.wearhf.intent.action.UPDATE_HELP_COMMANDS";

        private const string ExtraText = "com.realwear.wearhf.intent.extra.HELP_COMMANDS";

        private const string ExtraSource = "com.realwear.wearhf.intent.extra.SOURCE_PACKAGE";

        /// <summary>
        /// Resolves T from the container on first use and caches it, so every later access returns
        /// the same instance.
        /// </summary>
        protected T ViewModel => _viewModel ?? (_viewModel = App.Container.Resolve<T>());

        /// <summary>
        /// The landing, login and in-job screens get no dashboard button text and no dashboard
        /// voice command; every other subclass gets both.
        /// </summary>
        private bool _shouldHaveDashboardCommand => !(this is LandingActivity) && !(this is LoginActivity) && !(this is InJobActivity);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _logger = App.Container.Resolve<ILogger>();
            _eventMessenger = App.Container.Resolve<IEventMessenger>(); 
            // If either read or write storage permission is missing, the app is shut down, except
            // on the splash and login screens, which are allowed to run without them.
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) != Permission.Granted ||
                    ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                if (!(this is SplashScreenActivity) && !(this is LoginActivity))
                    AppTerminator.TerminateTheApp(this);
            }
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }


        protected virtual void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Must run from a subclass OnCreate, before OnStart, for the dashboard click handler to be
        /// attached. The toolbar layout must contain all four views looked up below.
        /// </summary>
        protected void SetupToolbar(Toolbar toolbar, 
            string navBack = "", 
            string title = "",
            string showHelp = "")
        {
            // An empty showHelp falls back to the localized default help label, while empty
            // navBack and title leave those labels blank.
            if (showHelp == "")
            {
                showHelp = GenericStrings.ShowHelp;
            }
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                // Clears the action bar's own title so that only the custom title view is shown.
                SupportActionBar.Title = string.Empty;

                var labelNavBack = toolbar.FindViewById<TextView>(Resource.Id.text_view_menu_back);
                var labelTitle = toolbar.FindViewById<TextView>(Resource.Id.textViewTitle);
                var labelShowHelp = toolbar.FindViewById<TextView>(Resource.Id.text_view_show_help);
                _buttonDashboard = toolbar.FindViewById<Button>(Resource.Id.button_dashboard);

                labelNavBack.Text = navBack;
                labelTitle.Text = title;
                labelShowHelp.Text = showHelp;

                if (_shouldHaveDashboardCommand)
                {
                    _buttonDashboard.Text = JobCompleteStrings.MenuDashboard;
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_shouldHaveDashboardCommand && _buttonDashboard != null)
            {
                _buttonDashboard.Click += ButtonDashboard_Click;
            }
        }

        protected override void OnStop()
        {
            if (_shouldHaveDashboardCommand && _buttonDashboard != null)
            {
                _buttonDashboard.Click -= ButtonDashboard_Click;
            }
            base.OnStop();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // The null-conditional guards the case where OnPause runs before any OnResume has
            // created a subscription.
            _autoSignoutWarningMessageSubscription?.Dispose();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Returning to the foreground counts as activity, so the inactivity timers restart
            // from zero.
            ViewModel.ResetInactivityTimers();
            _autoSignoutWarningMessageSubscription = _eventMessenger.Subscribe<AutoSignoutWarningMessage>(OnAutoSignoutWarningMessageReceived);
        }

        public override void OnUserInteraction()
        {
            // This will be triggered whenever the user interacts with any UI element.
            base.OnUserInteraction();
            ViewModel.ResetInactivityTimers();
        }

        /// <summary>
        /// Appends the dashboard command to the caller's list, which is therefore modified, and
        /// then broadcasts the whole list together with this package name as the current screen's
        /// voice help commands.
        /// </summary>
        protected void SetHelpCommands(IList<string> helpCommands)
        {
            if (_shouldHaveDashboardCommand)
            {
                helpCommands.Add(JobCompleteStrings.MenuDashboard);
            }
            var intent = new Intent(ActionUpdateHelp);
            intent.PutStringArrayListExtra(ExtraText, helpCommands);
            intent.PutExtra(ExtraSource, PackageName);
            SendBroadcast(intent);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel?.Dispose();
        }


        private void ButtonDashboard_Click(object sender, EventArgs e)
        {
            // from any screen all the way back to Dashboard
            var intent = new Intent(this, typeof(LandingActivity));
            // ClearTop finishes every activity stacked above an existing landing screen in the
            // task instead of pushing a second one.
            intent.SetFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        private void OnAutoSignoutWarningMessageReceived(AutoSignoutWarningMessage message)
        {
            _logger.Debug($"{GetType().Name} received {nameof(AutoSignoutWarningMessage)}, displaying warning prompt");
            // The message may arrive off the UI thread, so the dialog is built and shown on it.
            RunOnUiThread(() =>
            {
                using (var builder = new AlertDialog.Builder(this))
                {
                    builder.SetTitle(GenericStrings.Warning);
                    builder.SetMessage(GenericStrings.AutoSignoutWarningText);
                    builder.SetPositiveButton(GenericStrings.Ok, (sender, e) =>
                    {
                        // Acknowledging the warning counts as interaction and resets the
                        // inactivity timers.
                        OnUserInteraction();
                    });
                    // The dialog cannot be dismissed with back or by tapping outside it; the user
                    // has to press OK.
                    builder.SetCancelable(false);
                    builder.Create().Show();
                }
            });
        }
    }
}
