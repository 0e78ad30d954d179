/*
 * Base class for every screen bound to a view model of type T. It resolves that view model on
 * first use, forwards its property changes to an overridable handler and disposes it when the
 * activity is destroyed. On every screen except splash and login it ends the app when storage
 * permissions are missing, and restarts through the splash screen when repositories are not
 * initialized. While resumed it listens for auto sign-out warnings, and user input resets the view
 * model's inactivity timers.
 */
using System.ComponentModel;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using Autofac;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels;

namespace WorkfloPlus.Droid.Activities
{
    public abstract class BaseActivity<T> : AppCompatActivity where T : BaseViewModel
    {
        private T _viewModel;
        /// <summary>
        /// Resolved lazily and then kept in _viewModel, so OnCreate, the lifecycle methods and
        /// subclasses all share one instance per activity.
        /// </summary>
        protected T ViewModel =>
            _viewModel ??= App.Container.Resolve<T>();

        private ILogger _logger;
        private IEventMessenger _eventMessenger;
        /// <summary>
        /// Exists only between OnResume and OnPause, so only the foreground activity reacts to auto
        /// sign-out warnings.
        /// </summary>
        private ISubscription<AutoSignoutWarningMessage> _autoSignoutWarningMessageSubscription;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _logger = App.Container.Resolve<ILogger>();
            _eventMessenger = App.Container.Resolve<IEventMessenger>();

            // Both read and write external storage must be granted. Splash and Login are exempt so
            // they can still open while permissions are missing; any other screen ends the app.
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) != Permission.Granted ||
                ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                if (!(this is SplashScreenActivity) && !(this is LoginActivity))
                {
                    AppTerminator.TerminateTheApp(this);
                }
            }

            // OnDestroy removes this handler again.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (!(this is SplashScreenActivity) && !(this is LoginActivity))
            {
                try
                {
                    // A false result and a thrown exception are handled alike: both are logged and
                    // send the user back through the splash screen.
                    if (!App.Container.Resolve<IAppStartController>().CheckRepositoriesInitialized())
                    {
                        _logger.Error("Repositories not initialized, restarting app");
                        RestartApp();
                    }
                }
                catch (System.Exception e)
                {
                    _logger.Error("Repositories not initialized, restarting app", e);
                    RestartApp();
                }
            }
        }

        protected virtual void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing when toolbar is null. The back arrow icon is set only when homeEnabled is
        /// true, and the title defaults to empty.
        /// </summary>
        protected void SetupToolbar(Toolbar toolbar, bool homeAsUp, bool homeEnabled, string title = "")
        {
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(homeAsUp);
                SupportActionBar.SetHomeButtonEnabled(homeEnabled);
                if (homeEnabled)
                {
                    SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.icon_nav_back_material);
                }
                SupportActionBar.Title = title;
                toolbar.SetTitleTextColor(ContextCompat.GetColor(this, Resource.Color.white));
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Restarts the inactivity timers each time the screen returns to the foreground.
            ViewModel.ResetInactivityTimers();
            _autoSignoutWarningMessageSubscription = _eventMessenger.Subscribe<AutoSignoutWarningMessage>(OnAutoSignoutWarningMessageReceived);
        }

        protected override void OnPause()
        {
            base.OnPause();

            _autoSignoutWarningMessageSubscription?.Dispose();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel?.Dispose();
        }

        public override void OnUserInteraction()
        {
            base.OnUserInteraction();

            // Any touch, key or trackball event on this activity restarts the view model's
            // inactivity timers.
            ViewModel.ResetInactivityTimers();
        }

        private void OnAutoSignoutWarningMessageReceived(AutoSignoutWarningMessage message)
        {
            _logger.Debug($"{this.GetType().Name} received AutoSignoutWarningMessage, displaying warning prompt");

            // RunOnUiThread moves dialog creation onto the UI thread, whatever thread the
            // messenger delivers the message on.
            RunOnUiThread(() =>
            {
                using (AlertDialog.Builder builder = new AlertDialog.Builder(this))
                {
                    builder.SetTitle(GenericStrings.Warning);
                    builder.SetMessage(GenericStrings.AutoSignoutWarningText);
                    // Pressing OK counts as user interaction and resets the timers. Because
                    // SetCancelable(false) is set, OK is the only way to close the dialog.
                    builder.SetPositiveButton(GenericStrings.Ok, (sender, e) =>
                    {
                        OnUserInteraction();
                    });
                    builder.SetCancelable(false);
                    builder.Create().Show();
                }
            });
        }

        private void RestartApp()
        {
            // ClearTop removes activities above an existing splash instance in the task, and
            // Finish closes this screen, so the splash screen picks the initial screen again.
            Intent intent = new Intent(this, typeof(SplashScreenActivity));
            intent.SetFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
            Finish();
        }
    }
}
