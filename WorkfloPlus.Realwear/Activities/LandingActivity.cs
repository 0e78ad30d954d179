/*
 * Runs the home screen. Its buttons call navigation methods on LandingViewModel, and the view
 * model calls back through Navigate and ShowAlert after the activity registers itself with
 * RegisterHostCapability. Navigate maps the requested view-model type to the activity to open. The
 * screen also shows how much data is still waiting to sync. Each change to IsSyncing restarts a
 * three-second timer; when it fires, the sync status is refreshed and the size label redrawn, and
 * the timer stops itself. Barcode scans go out to an external scanner intent, and the text it
 * returns comes back through OnActivityResult to the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views.Animations;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.Landing;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using Math = System.Math;
using Timer = System.Timers.Timer;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using Android.Views.InputMethods;
using Android.Views;

namespace WorkfloPlus.Realwear.Activities
{
    [Activity(Theme = "@style/AppTheme")]
    public class LandingActivity : BaseActivity<LandingViewModel>, INavigator, IHostCapability, IAlert
    {
        /// <summary>
        /// Request code passed to StartActivityForResult for scans; OnActivityResult only handles
        /// results carrying this code.
        /// </summary>
        const int BarcodeRequestCode = 1984;
        private TextView _labelUsername;
        private TextView _labelDate;
        private TextView _labelNewScheduledJobs;

        private Button _buttonNewJob;
        private Button _buttonScanCode;
        private Button _buttonShowJobs;
        private Button _buttonShowSchedule;
        private Button _buttonJobHistory;
        private Button _buttonSettings;
        private Button _buttonRequestHelp;

        private LinearLayout _layoutSyncStatus;
        private ImageView _imageViewSyncingIcon;
        private ImageView _imageViewSyncPendingIcon;
        private TextView _labelSyncStatus;

        private Animation _animationSyncingIcon;
        /// <summary>
        /// True while the rotate animation is running on the syncing icon, so repeated refreshes do
        /// not restart it.
        /// </summary>
        private bool _isSyncing = false;

        private const string ScanBarcode = "com.realwear.barcodereader.intent.action.SCAN_BARCODE";
        private const string ExtraResult = "com.realwear.barcodereader.intent.extra.RESULT";
        private const string ExtraCode128 = "com.realwear.barcodereader.intent.extra.CODE_128";
        private const string ExtraCodeDm = "com.realwear.barcodereader.intent.extra.CODE_DM";
        private const string ExtraCodeEanUpc = "com.realwear.barcodereader.intent.extra.CODE_EAN_UPC";
        private const string ExtraCodeQr = "com.realwear.barcodereader.intent.extra.CODE_QR";

        private Timer _lastCheckTimer;
        /// <summary>
        /// Delay in milliseconds between an IsSyncing change and the follow-up sync status refresh.
        /// </summary>
        private const int LastCheckedTimeoutMs = 3000;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_landing);

            // Registers this activity with the view model as its navigator and alert host.
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
            _labelUsername = FindViewById<TextView>(Resource.Id.text_view_username);
            _labelDate = FindViewById<TextView>(Resource.Id.label_date);
            _labelNewScheduledJobs = FindViewById<TextView>(Resource.Id.text_view_unseen_scheduled_jobs);

            _buttonNewJob = FindViewById<Button>(Resource.Id.button_new_job);
            _buttonScanCode = FindViewById<Button>(Resource.Id.button_scan_code);
            _buttonShowJobs = FindViewById<Button>(Resource.Id.button_show_jobs);
            _buttonShowSchedule = FindViewById<Button>(Resource.Id.button_show_schedule);
            _buttonSettings = FindViewById<Button>(Resource.Id.button_settings);
            _buttonJobHistory = FindViewById<Button>(Resource.Id.button_job_history);
            _buttonRequestHelp = FindViewById<Button>(Resource.Id.button_request_help);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar_landing);
            SetupToolbar(toolbar);
            // 255 is full opacity, so the toolbar background is drawn solid.
            toolbar.Background.SetAlpha(255);

            _layoutSyncStatus = FindViewById<LinearLayout>(Resource.Id.layout_sync_status);
            _imageViewSyncingIcon = FindViewById<ImageView>(Resource.Id.image_view_syncing_icon);
            _imageViewSyncPendingIcon = FindViewById<ImageView>(Resource.Id.image_view_sync_pending_icon);
            _labelSyncStatus = FindViewById<TextView>(Resource.Id.label_sync_status);

            _animationSyncingIcon = AnimationUtils.LoadAnimation(this, Resource.Animation.rotate_clockwise);

            SetText();
            SetVisibility();
        }

        /// <summary>
        /// Initialise runs again on every resume because OnPause disposes the view model. The sync
        /// status is awaited before SetupSyncingCounter so that the counter reads fresh values.
        /// </summary>
        protected async override void OnResume()
        {
            base.OnResume();

            ViewModel.Initialise();

            SetHelp();
            SetText();
            await ViewModel.UpdateSyncStatusAsync();
            await SetupSyncingCounter();
        }


        /// <summary>
        /// Handlers are attached here and removed in OnStop, so a stop/start cycle never leaves a
        /// button with two handlers.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            _buttonNewJob.Click += ButtonNewJob_Click;
            _buttonSettings.Click += ButtonSettings_Click;
            _buttonShowSchedule.Click += ButtonShowSchedule_Click;
            _buttonShowJobs.Click += ButtonShowJobs_Click;
            _buttonRequestHelp.Click += ButtonRequestHelp_Click;
            _buttonJobHistory.Click += ButtonJobHistory_Click;
            _buttonScanCode.Click += ButtonScanCode_Click;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Stops the timer first so that no refresh fires while the activity is paused.
            StopLastCheckedTimer();
            ViewModel.Dispose();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _buttonNewJob.Click -= ButtonNewJob_Click;
            _buttonSettings.Click -= ButtonSettings_Click;
            _buttonShowSchedule.Click -= ButtonShowSchedule_Click;
            _buttonShowJobs.Click -= ButtonShowJobs_Click;
            _buttonRequestHelp.Click -= ButtonRequestHelp_Click;
            _buttonJobHistory.Click -= ButtonJobHistory_Click;
            _buttonScanCode.Click -= ButtonScanCode_Click;
        }

        /// <summary>
        /// Unknown types leave the intent null and nothing starts. For ScheduleViewModel, a
        /// navigationObject whose string is "Schedule" opens the schedule; any other value,
        /// including null, opens the job list. For JobDetailsViewModel the object is cast, so it
        /// must be a JobDetailsNavigation.
        /// </summary>
        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            Intent intent = null;

            if (typeof(T) == typeof(NewJobViewModel))
            {
                intent = new Intent(this, typeof(NewJobActivity));
            }
            else if (typeof(T) == typeof(SettingsViewModel))
            {
                intent = new Intent(this, typeof(SettingsActivity));
            }
            else if (typeof(T) == typeof(ScheduleViewModel))
            {
                if (navigationObject != null && navigationObject.ToString() == "Schedule")
                {
                    intent = new Intent(this, typeof(Schedule.ScheduleActivity));
                }
                else
                {
                    intent = new Intent(this, typeof(JobList.JobListActivity));
                }
            }
            else if (typeof(T) == typeof(JobHistoryViewModel))
            {
                intent = new Intent(this, typeof(JobHistory.JobHistoryActivity));
            }
            else if (typeof(T) == typeof(JobDetailsViewModel))
            {
                intent = Navigation.JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, this, (Core.ViewModels.Support.JobDetailsNavigation)navigationObject);
            }
            if (intent != null)
            {
                StartActivity(intent);
            }
        }

        public void ShowAlert(int id)
        {
            // No dialog is shown while the activity is closing.
            if (IsFinishing)
                return;

            // The two remote-expert messages insert the view model's product name into the
            // localized text; an unknown id shows nothing.
            switch (id)
            {
                case LandingViewModel.AlertRemoteExpertAppNotInstalled:
                    AlertFactory.GetAlert(this, GenericStrings.Error,
                            string.Format(GenericStrings.RemoteExpertAppNotInstalled, ViewModel.RemoteExpertProductName),
                            GenericStrings.Ok, null, null,
                            SetHelp).Show();
                    break;
                case LandingViewModel.AlertRemoteExpertWebCannotOpen:
                    AlertFactory.GetAlert(this, GenericStrings.Error,
                        string.Format(GenericStrings.RemoteExpertWebCannotOpen, ViewModel.RemoteExpertProductName),
                        GenericStrings.Ok, null, null,
                        SetHelp).Show();
                    break;
                case LandingViewModel.AlertUnableToLaunchJob:
                    AlertFactory.GetAlert(this, GenericStrings.UnableToLaunchJob, GenericStrings.InvalidBarcodeScanned, GenericStrings.Ok, null, null, SetHelp).Show();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The IsBusy update runs on the UI thread, whatever thread raised the event. While busy,
        /// only the new-job and settings buttons are disabled.
        /// </summary>
        protected override async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsFinishing)
                return;

            if (e.PropertyName == nameof(ViewModel.IsBusy))
            {
                RunOnUiThread(() =>
                {
                    _buttonNewJob.Enabled = !ViewModel.IsBusy;
                    _buttonSettings.Enabled = !ViewModel.IsBusy;
                    SetText();
                });
            }
            else if (e.PropertyName == nameof(ViewModel.IsSyncing))
            {
                // Stopping before starting keeps at most one timer alive, so a burst of IsSyncing
                // changes ends in a single refresh three seconds after the last change.
                StopLastCheckedTimer();
                StartLastCheckedTimer();
                await SetupSyncingCounter();
            }

            
        }
        
        protected async override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // A result code of -1 is Android's OK result; cancelled scans and results for other
            // requests are ignored.
            if ((int)resultCode == -1 && requestCode == BarcodeRequestCode && data != null)
            {
                await ViewModel.HandleBarcodeScannedAsync(data.GetStringExtra(ExtraResult));
            }
        }

        /// <summary>
        /// System.Timers.Timer fires on a thread-pool thread, so the view is updated through
        /// RunOnUiThread. The timer then stops itself, making each start a one-shot refresh.
        /// </summary>
        private async void LastCheckedTimerElapsed(object sender, ElapsedEventArgs e)
        {
            await ViewModel.UpdateSyncStatusAsync();
            RunOnUiThread(async () =>
            {
                await SetupSyncingCounter();
                StopLastCheckedTimer();
            });
        }

        private void StartLastCheckedTimer()
        {
            _lastCheckTimer = new Timer { Interval = LastCheckedTimeoutMs, Enabled = true };
            _lastCheckTimer.Elapsed += LastCheckedTimerElapsed;
            _lastCheckTimer.Start();
        }

        private void StopLastCheckedTimer()
        {
            if (_lastCheckTimer != null)
            {
                _lastCheckTimer.Elapsed -= LastCheckedTimerElapsed;
                _lastCheckTimer.Stop();
                _lastCheckTimer.Dispose();
                _lastCheckTimer = null;
            }
        }

        /// <summary>
        /// When data is waiting and the status bar is already shown, there is a one-second wait
        /// before redrawing. Otherwise the layout is hidden and the icon animation cleared.
        /// </summary>
        private async Task SetupSyncingCounter()
        {
            if (ViewModel.HasFilesAwaitingSync && _layoutSyncStatus.Visibility == ViewStates.Visible)
            {
                await Task.Delay(1000);
            }
            if (ViewModel.HasFilesAwaitingSync)
            {
                RunOnUiThread(() =>
                {
                    // HasFilesAwaitingSync is read again here, after the delay.
                    _layoutSyncStatus.Visibility = ViewModel.HasFilesAwaitingSync ? ViewStates.Visible : ViewStates.Gone;

                    string[] suffix = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };   // Longs run out around EB
                    long value = ViewModel.FileSizeRemaining;
                    long abs = Math.Abs(value);
                    // The power of 1024 selects the unit. For example, 1536 bytes gives a
                    // base-1024 log of about 1.06, which floors to 1, so 1536 / 1024 = 1.5 and the
                    // label reads 1.5KB.
                    int mag = Convert.ToInt32(Math.Floor(Math.Log(abs, 1024)));
                    double adjustedSize = Math.Round(abs / Math.Pow(1024, mag), 1);

                    // The sign is reapplied after scaling the absolute value, so a negative count
                    // keeps its minus sign.
                    _labelSyncStatus.Text = (Math.Sign(value) * adjustedSize).ToString() + suffix[mag];
                    
                    _imageViewSyncingIcon.Visibility = ViewModel.IsSyncing ? ViewStates.Visible : ViewStates.Gone;
                    _imageViewSyncPendingIcon.Visibility = !ViewModel.IsSyncing ? ViewStates.Visible : ViewStates.Gone;

                    // While syncing, the spinner runs and the remaining-data suffix is shown;
                    // otherwise the pending icon and the pending suffix are shown.
                    if(_imageViewSyncingIcon.Visibility == ViewStates.Visible)
                    {
                        if (!_isSyncing)
                        {
                            _imageViewSyncingIcon.StartAnimation(_animationSyncingIcon);
                            _isSyncing = true;
                        }
                        _labelSyncStatus.Text += GenericStrings.DataRemaining;
                    }
                    else
                    {
                        _isSyncing = false;
                        _imageViewSyncingIcon.ClearAnimation();
                        _labelSyncStatus.Text += GenericStrings.DataPending;
                    }
                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    _layoutSyncStatus.Visibility = ViewStates.Gone;
                    _imageViewSyncingIcon.ClearAnimation();
                });
            }
        }

        /// <summary>
        /// Called from OnCreate, OnResume and IsBusy changes so that the labels follow the view
        /// model.
        /// </summary>
        private void SetText()
        {
            _labelUsername.Text = ViewModel.UsernameDisplay;
            _labelDate.Text = ViewModel.DateDisplay;
            // Invisible rather than Gone keeps the badge's space in the layout when there are no
            // unseen jobs.
            _labelNewScheduledJobs.Visibility = ViewModel.HasUnseenScheduledJobs ? ViewStates.Visible : ViewStates.Invisible;
            _labelNewScheduledJobs.Text = ViewModel.UnseenScheduledJobsCount.ToString();
            _buttonNewJob.Text = LandingStrings.NewJob;
            _buttonScanCode.Text = LandingStrings.ScanCode;
            _buttonShowSchedule.Text = LandingStrings.ShowSchedule;
            _buttonShowJobs.Text = LandingStrings.ShowJobs;
            _buttonSettings.Text = LandingStrings.ShowSettings;
            _buttonJobHistory.Text = LandingStrings.HistoryRealwear;
            _buttonRequestHelp.Text = GenericStrings.RequestHelp;
        }

        private void SetVisibility()
        {
            // Evaluated only once in OnCreate; a later change to ShowGetHelp is not reflected
            // until the activity is recreated.
            _buttonRequestHelp.Visibility = ViewModel.ShowGetHelp ? ViewStates.Visible : ViewStates.Invisible;
        }

        private void ButtonNewJob_Click(object sender, EventArgs e)
        {
            ViewModel.GoToNewJob();
        }

        private void ButtonSettings_Click(object sender, EventArgs e)
        {
            ViewModel.GoToSettings();
        }

        private void ButtonShowSchedule_Click(object sender, EventArgs e)
        {
            ViewModel.GoToSchedule();
        }

        private void ButtonShowJobs_Click(object sender, EventArgs e)
        {
            ViewModel.GoToJobs();
        }

        private void ButtonRequestHelp_Click(object sender, EventArgs e)
        {// Updates idle time
            OnUserInteraction();

            ViewModel.RequestHelp();
        }

        private void ButtonJobHistory_Click(object sender, EventArgs e)
        {
            ViewModel.GoToJobHistory();
        }

        private void ButtonScanCode_Click(object sender, EventArgs e)
        {
            // Updates idle time
            OnUserInteraction();

            // Asks the external scanner for Code 128, Data Matrix, EAN/UPC and QR codes; the
            // decoded text returns in OnActivityResult under ExtraResult.
            var intent = new Intent(ScanBarcode);
            intent.PutExtra(ExtraCode128, true);
            intent.PutExtra(ExtraCodeDm, true);
            intent.PutExtra(ExtraCodeEanUpc, true);
            intent.PutExtra(ExtraCodeQr, true);
            StartActivityForResult(intent, BarcodeRequestCode);
        }

        /// <summary>
        /// Voice commands mirror the button labels. History is offered only while its button is
        /// enabled, and request help only when ShowGetHelp is set. The landing screen is excluded
        /// from the dashboard command, so the base class adds nothing to this list.
        /// </summary>
        private void SetHelp()
        {
            var helpCommands = new List<string>
            {
                LandingStrings.NewJob,
                LandingStrings.ShowJobs,
                LandingStrings.ShowSchedule,
                LandingStrings.ShowSettings,
                LandingStrings.ScanCode
            };

            if (_buttonJobHistory.Enabled)
            {
                helpCommands.Add(LandingStrings.History);
            }

            if (ViewModel.ShowGetHelp)
            {
                helpCommands.Add(GenericStrings.RequestHelp);
            }

            SetHelpCommands(helpCommands);
        }

    }
}
