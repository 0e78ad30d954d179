/*
 * Drives the dashboard screen: it reads texts from app state, the help controller and the date
 * services, keeps upload and scheduled-job state in notifying properties, and turns user actions
 * into navigation or numbered alerts through the base view model. Initialise sets up three
 * messenger subscriptions, each guarded by a null check so repeated calls never subscribe twice,
 * and Dispose removes them and nulls the fields so the next Initialise subscribes again.
 * Sync-upload messages set IsSyncing directly, while scheduled-job and sync-complete messages
 * rerun Initialise to recount. UpdateSyncStatusAsync is called separately and is the only place
 * the awaiting flag and size change.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.MessageTypes;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// The dashboard: who is signed in, today's date, new scheduled jobs, upload status, the
    /// screens it leads to, remote-expert help and starting a job from a scanned code. The host
    /// calls Initialise on resume and Dispose on pause.
    /// </summary>
    public class LandingViewModel : BaseViewModel
    {
        /// <summary>
        /// Ids handed to InvokeShowAlert so the host can tell which alert to show; they only need
        /// to stay distinct within this view model.
        /// </summary>
        public const int AlertRemoteExpertAppNotInstalled = 1;
        public const int AlertRemoteExpertWebCannotOpen = 2;
        public const int AlertUnableToLaunchJob = 3;
        /// <summary>
        /// Passed as the navigation parameter by GoToSchedule, which is the only thing that tells
        /// that path apart from GoToJobs, since both open the same view model.
        /// </summary>
        public const string ScheduleNavigation = "Schedule";

        private readonly IAppState _appState;
        private readonly IRequestHelpController _requestHelpController;
        private readonly IJobInstanceStartController _jobInstanceStartController;
        private readonly IUploadController _uploadController;
        private readonly IEventMessenger _eventMessenger;
        private readonly IDateTimeFormatter _dateTimeFormatter;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// Each subscription field doubles as a flag: null means not subscribed, which Initialise
        /// checks and Dispose restores.
        /// </summary>
        private ISubscription<SyncUploadMessage> _syncUploadSubscription;
        private ISubscription<ScheduledJobNotificationMessage> _scheduledJobsSubscription;
        private ISubscription<SyncMessage> _syncSubscription;
        private bool _isSyncing;
        private bool _hasFilesAwaitingSync;
        private long _fileSizeRemaining;
        private int _unseenScheduledJobsCount;

        public override string AnalyticsScreenName => "Landing";

        public string RemoteExpertProductName => _requestHelpController.RemoteExpertProductName;
        public bool ShowGetHelp => _requestHelpController.IsHelpEnabled;
        public string UsernameDisplay => _appState.GetNameOrUsername();
        /// <summary>
        /// Built on every read, so the date is current whenever the host redraws; it is formatted
        /// with CurrentCulture.
        /// </summary>
        public string DateDisplay => _dateTimeFormatter.FormatLocalDate(_dateTimeProvider.GetCurrentLocalDateTime(), CultureInfo.CurrentCulture);

        public bool IsSyncing { get => _isSyncing; private set => SetProperty(ref _isSyncing, value); }
        public bool HasFilesAwaitingSync { get => _hasFilesAwaitingSync; private set => SetProperty(ref _hasFilesAwaitingSync, value); }
        public long FileSizeRemaining { get => _fileSizeRemaining; private set => SetProperty(ref _fileSizeRemaining, value); }
        public int UnseenScheduledJobsCount { get => _unseenScheduledJobsCount; private set => SetProperty(ref _unseenScheduledJobsCount, value); }
        /// <summary>
        /// Derived on each read with no backing field; e.g. a count of 0 gives false and 3 gives
        /// true.
        /// </summary>
        public bool HasUnseenScheduledJobs => UnseenScheduledJobsCount > 0;

        public LandingViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController, IAppState appState,
            IRequestHelpController requestHelpController, IJobInstanceStartController jobInstanceStartController,
            IUploadController uploadController, IEventMessenger eventMessenger, IDateTimeFormatter dateTimeFormatter,
            IDateTimeProvider dateTimeProvider, ILogger logger)
            : base(analytics, autoSignoutController)
        {
            _appState = appState;
            _requestHelpController = requestHelpController;
            _jobInstanceStartController = jobInstanceStartController;
            _uploadController = uploadController;
            _eventMessenger = eventMessenger;
            _dateTimeFormatter = dateTimeFormatter;
            _dateTimeProvider = dateTimeProvider;
            _logger = logger;
        }

        /// <summary>
        /// Undoes the Dispose of the last pause, follows uploads, and counts the new scheduled jobs,
        /// again whenever a sync brings new ones or ends (it may have removed some; the host redraws
        /// its texts when IsBusy drops).
        /// </summary>
        public async void Initialise()
        {
            // Cleared first so the instance counts as live again after a Dispose; the
            // subscriptions below are re-added for the same reason.
            _disposed = false;
            if (_syncUploadSubscription == null)
                _syncUploadSubscription = _eventMessenger.Subscribe<SyncUploadMessage>(OnSyncUploadMessage);
            if (_scheduledJobsSubscription == null)
                _scheduledJobsSubscription = _eventMessenger.Subscribe<ScheduledJobNotificationMessage>(m => Initialise());
            if (_syncSubscription == null)
                _syncSubscription = _eventMessenger.Subscribe<SyncMessage>(m => { if (m.MessageType == SyncMessageType.SyncComplete) Initialise(); });

            // IsBusy brackets the count, and the finally clears it even when counting throws, in
            // which case the previous count stays.
            IsBusy = true;
            try
            {
                UnseenScheduledJobsCount = await _jobInstanceStartController.GetCountOfScheduledWorkSummaryScheduledJobModels();
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to count the new scheduled jobs", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the outstanding size first and asks whether tasks remain only when it is above
        /// zero, because &amp;&amp; short-circuits; e.g. size 0 gives awaiting false without the
        /// second call and leaves FileSizeRemaining at its last value.
        /// </summary>
        public async Task UpdateSyncStatusAsync()
        {
            var size = await _uploadController.GetOutstandingSyncTasksFileSizeAsync();
            // The host shows the size, so a queue without bytes left counts as nothing awaiting. As on
            // the phone's dashboard, a size is stored only above zero and before the flag.
            var awaiting = size > 0 && await _uploadController.HasOutstandingSyncTasksAsync();
            if (awaiting)
                FileSizeRemaining = size;
            HasFilesAwaitingSync = awaiting;
        }

        /// <summary>
        /// A scanned workfloplus: code starts a job of its workflow and opens it; anything else
        /// raises the unable-to-launch alert.
        /// </summary>
        public async Task HandleBarcodeScannedAsync(string barcode)
        {
            // The scanner's result reaches the host before it resumes (Initialise): it is there again.
            _disposed = false;
            IsBusy = true;
            try
            {
                // Every scanned string goes to the controller; a null result is the failure signal
                // here, while an exception reaches the caller once the finally has cleared IsBusy.
                var jobInstance = await _jobInstanceStartController.StartJobInstanceFromQrCodeAsync(barcode);
                if (jobInstance == null)
                {
                    InvokeShowAlert(AlertUnableToLaunchJob);
                    return;
                }

                // Carries the started instance's job, instance and scheduled job ids, with its
                // name as the title.
                InvokeNavigate<JobDetailsViewModel>(new JobDetailsNavigation
                {
                    JobId = jobInstance.JobId,
                    JobInstanceId = jobInstance.JobInstanceId,
                    Title = jobInstance.Name,
                    ScheduledJobId = jobInstance.ScheduledJobId
                });
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void GoToNewJob() => InvokeNavigate<NewJobViewModel>();

        public void GoToSettings() => InvokeNavigate<SettingsViewModel>();

        public void GoToSchedule() => InvokeNavigate<ScheduleViewModel>(ScheduleNavigation);

        public void GoToJobs() => InvokeNavigate<ScheduleViewModel>();

        public void GoToJobHistory() => InvokeNavigate<JobHistoryViewModel>();

        public void RequestHelp()
        {
            // GetHelp returns false when help could not be opened; IsUri then picks the alert: the
            // web one for a URI target, otherwise the app-not-installed one.
            if (!_requestHelpController.GetHelp())
                InvokeShowAlert(_requestHelpController.IsUri ? AlertRemoteExpertWebCannotOpen : AlertRemoteExpertAppNotInstalled);
        }

        /// <summary>
        /// Unsubscribes whatever is held and nulls each field whatever the value of disposing, so a
        /// later Initialise starts from scratch.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_syncUploadSubscription != null)
            {
                _eventMessenger.Unsubscribe(_syncUploadSubscription);
                _syncUploadSubscription = null;
            }

            if (_scheduledJobsSubscription != null)
            {
                _eventMessenger.Unsubscribe(_scheduledJobsSubscription);
                _scheduledJobsSubscription = null;
            }

            if (_syncSubscription != null)
            {
                _eventMessenger.Unsubscribe(_syncSubscription);
                _syncSubscription = null;
            }

            base.Dispose(disposing);
        }

        private void OnSyncUploadMessage(SyncUploadMessage message)
        {
            // Any of the four start-type messages marks syncing and every other type clears it, so
            // the flag follows the most recent message.
            switch (message.MessageType)
            {
                case SyncUploadMessageType.Start:
                case SyncUploadMessageType.Started:
                case SyncUploadMessageType.JobInstanceSyncTaskStarted:
                case SyncUploadMessageType.ResourceUploadSyncTaskStarted:
                    IsSyncing = true;
                    break;
                default:
                    IsSyncing = false;
                    break;
            }
        }
    }
}
