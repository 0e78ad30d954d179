/*
 * Backs the home list: it loads unfinished job instances, workflow suggestions and scheduled jobs
 * from the device, keeps the upload state, and turns row taps into navigation or numbered alerts.
 * Subscribe adds three messenger subscriptions once, guarded by the list count, and is reached
 * from both Initialize and RefreshJobInstances, so a refresh restores them after Unsubscribe.
 * Download progress updates rows in place, upload messages either mark syncing or reread the
 * upload state, and a completed sync starts a device-only refresh or, if one is running, flags
 * another to follow it. IsRefreshing keeps refreshes from overlapping, and _refreshAgain carries a
 * sync completion that arrived during a refresh to a second pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models.Scheduler;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Core.WebApi;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// The home list: unfinished job instances, suggested workflows and scheduled jobs, with the
    /// upload state. Rows open the job details; a pull refreshes from the server. Alerts use the
    /// Alerts ids. Messages are received between Initialize (or a refresh) and Unsubscribe.
    /// </summary>
    public class ScheduleViewModel : BaseViewModel, IWorkSummaryClickListener
    {
        private readonly IWorkSummaryController _workSummaryController;
        private readonly ISyncController _syncController;
        private readonly IUploadController _uploadController;
        private readonly IWorkSummarySyncStatusUpdater _syncStatusUpdater;
        private readonly IEventMessenger _eventMessenger;
        private readonly IAppState _appState;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IDateTimeFormatter _dateTimeFormatter;
        private readonly ILogger _logger;
        /// <summary>
        /// Empty means not subscribed; Subscribe checks the count and Unsubscribe empties it.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        private bool _isRefreshing;
        /// <summary>
        /// Set when a sync completes during a refresh, so RefreshJobInstances runs once more after
        /// the current pass instead of overlapping it.
        /// </summary>
        private bool _refreshAgain;
        private bool _hasFilesAwaitingSync;
        private bool _isSyncing;
        private long _fileSizeRemaining;
        /// <summary>
        /// Stays false until the first successful load and is never cleared afterwards.
        /// </summary>
        private bool _hasResults;
        /// <summary>
        /// These lists are null until the first successful load, which is why readers check them
        /// for null.
        /// </summary>
        private IList<WorkSummaryModel> _workSummaries;
        private IList<WorkflowSuggestionModel> _suggestions;
        private IList<WorkSummaryScheduledJobModel> _scheduledJobs;

        public ScheduleViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController,
            IWorkSummaryController workSummaryController, ISyncController syncController, IUploadController uploadController,
            IWorkSummarySyncStatusUpdater syncStatusUpdater, IEventMessenger eventMessenger, IAppState appState,
            IDateTimeProvider dateTimeProvider, IDateTimeFormatter dateTimeFormatter, ILogger logger)
            : base(analytics, autoSignoutController)
        {
            _workSummaryController = workSummaryController;
            _syncController = syncController;
            _uploadController = uploadController;
            _syncStatusUpdater = syncStatusUpdater;
            _eventMessenger = eventMessenger;
            _appState = appState;
            _dateTimeProvider = dateTimeProvider;
            _dateTimeFormatter = dateTimeFormatter;
            _logger = logger;
        }

        public override string AnalyticsScreenName => "Schedule";

        public string UsernameDisplay => _appState.GetNameOrUsername();

        /// <summary>
        /// Built with CurrentUICulture on every read, so the date stays current.
        /// </summary>
        public string DateDisplay => _dateTimeFormatter.FormatLocalDate(_dateTimeProvider.GetCurrentLocalDateTime(), CultureInfo.CurrentUICulture);

        public bool IsRefreshing { get => _isRefreshing; private set => SetProperty(ref _isRefreshing, value); }

        /// <summary>
        /// True only while there is data to upload, so FileSizeRemaining is then above zero.
        /// </summary>
        public bool HasFilesAwaitingSync { get => _hasFilesAwaitingSync; private set => SetProperty(ref _hasFilesAwaitingSync, value); }

        public bool IsSyncing { get => _isSyncing; private set => SetProperty(ref _isSyncing, value); }

        /// <summary>
        /// The last size above zero; it tells what is to upload while HasFilesAwaitingSync.
        /// </summary>
        public long FileSizeRemaining { get => _fileSizeRemaining; private set => SetProperty(ref _fileSizeRemaining, value); }

        public bool HasResults { get => _hasResults; private set => SetProperty(ref _hasResults, value); }

        public IList<WorkSummaryModel> WorkSummaries { get => _workSummaries; private set => SetProperty(ref _workSummaries, value); }

        public IList<WorkflowSuggestionModel> Suggestions { get => _suggestions; private set => SetProperty(ref _suggestions, value); }

        public IList<WorkSummaryScheduledJobModel> ScheduledJobs { get => _scheduledJobs; private set => SetProperty(ref _scheduledJobs, value); }

        public void Initialize()
        {
            Subscribe();
        }

        public void Unsubscribe()
        {
            _subscriptions.ForEach(s => s.Dispose());
            _subscriptions.Clear();
        }

        /// <summary>
        /// Reloads the lists from the device; with syncWithServer the user data is synchronised
        /// first and a failed sync raises its alert.
        /// </summary>
        public async Task RefreshJobInstances(bool syncWithServer)
        {
            // A call made during a refresh is dropped; a sync completion that arrives meanwhile is
            // picked up through _refreshAgain instead.
            if (IsRefreshing)
                return;

            // Resubscribes in case Unsubscribe ran, so messages are followed again after a
            // refresh.
            Subscribe();
            IsRefreshing = true;
            try
            {
                if (syncWithServer)
                    ShowSyncResultAlert(await _syncController.SynchronizeUserDataAsync(false));

                await LoadAsync();
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to refresh the schedule", ex);
                // Any failure in sync or load shows the general alert; the lists keep their
                // previous content, as LoadAsync sets them only at the end.
                InvokeShowAlert((int)Alerts.GeneralError);
            }
            finally
            {
                IsRefreshing = false;
            }

            // A sync that finished during this load may have stored what it had already read.
            if (_refreshAgain)
            {
                _refreshAgain = false;
                // The flag is cleared before the call, so each pass that saw a completion causes
                // one more device-only pass.
                await RefreshJobInstances(false);
            }
        }

        public async Task UpdateSyncStatusAsync()
        {
            try
            {
                var size = await _uploadController.GetOutstandingSyncTasksFileSizeAsync();
                // Only the values of the summaries are used, to tell whether any task is active.
                var summaries = await _uploadController.GetSyncTaskSummariesForAllOutstandingJobInstances();
                // This also runs off the main thread while the dashboard reads the flag and then the
                // size, so a size is stored only above zero and before the flag: a set flag has its size.
                if (size > 0)
                    FileSizeRemaining = size;
                HasFilesAwaitingSync = size > 0;
                // Syncing when any summary has an active job-instance or resource-upload task,
                // e.g. 0 + 2 gives true; a null result gives false.
                IsSyncing = summaries?.Values.Any(s => s.ActiveJobInstanceSyncTasks + s.ActiveResourceUploadSyncTasks > 0) == true;

                // Read once into a local so the check and the call use the same list even if a
                // load replaces it meanwhile.
                var workSummaries = WorkSummaries;
                if (workSummaries != null)
                    await _syncStatusUpdater.RefreshSyncStatusAsync(workSummaries);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to read the sync status", ex);
            }
        }

        public void NewJobsSelected()
        {
            InvokeNavigate<NewJobViewModel>();
        }

        public void WorkSummaryItemSelected(int index)
        {
            // A missing list or an index out of range ends the call without navigating.
            var workSummary = WorkSummaries?.ElementAtOrDefault(index);
            if (workSummary == null)
                return;

            InvokeNavigate<JobDetailsViewModel>(new JobDetailsNavigation
            {
                JobId = workSummary.JobId,
                JobInstanceId = workSummary.JobInstanceId,
                ScheduledJobId = workSummary.ScheduledJobId,
                Metadata = new Dictionary<string, string>()
            });
        }

        public void SuggestionItemSelected(Guid workflowId)
        {
            InvokeNavigate<JobDetailsViewModel>(new JobDetailsNavigation
            {
                JobId = workflowId,
                Metadata = new Dictionary<string, string>()
            });
        }

        /// <summary>
        /// Opens the scheduled job's next open task: its running job instance, or its workflow to
        /// start one. A job without such a task raises NoTasksForScheduledJob.
        /// </summary>
        public async Task ScheduledJobSelected(int index)
        {
            // Null when there is no list, the index is out of range, or the row has no id.
            var scheduledJobId = ScheduledJobs?.ElementAtOrDefault(index)?.ScheduledJobId;
            if (scheduledJobId == null)
                return;

            try
            {
                var scheduledJob = await _workSummaryController.GetWorkSummaryScheduledJobModelByScheduledJobId(scheduledJobId);
                // The first task, in list order, that is neither complete nor abandoned is taken.
                var task = scheduledJob?.Tasks?.FirstOrDefault(t => t.State != ScheduledTaskState.Complete && t.State != ScheduledTaskState.Abandon);
                // ArtifactId must parse as a Guid, since it becomes the JobId; a task whose id
                // does not parse is treated like no task.
                if (task == null || !Guid.TryParse(task.ArtifactId, out var jobId))
                {
                    InvokeShowAlert((int)Alerts.NoTasksForScheduledJob);
                    return;
                }

                InvokeNavigate<JobDetailsViewModel>(new JobDetailsNavigation
                {
                    JobId = jobId,
                    JobInstanceId = Guid.TryParse(task.ClientJobId, out var jobInstanceId) ? jobInstanceId : (Guid?)null,
                    ScheduledJobId = scheduledJobId,
                    Title = scheduledJob.Name,
                    Metadata = new Dictionary<string, string>()
                });
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to open ScheduledJobId=[{scheduledJobId}]", ex);
                InvokeShowAlert((int)Alerts.GeneralError);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Subscriptions are dropped only when disposing is true.
            if (disposing)
                Unsubscribe();

            base.Dispose(disposing);
        }

        /// <summary>
        /// HasResults is set first, as the screen draws the lists only once there are results.
        /// </summary>
        private async Task LoadAsync()
        {
            // Every step is awaited before anything is published, so a failure leaves all lists as
            // they were and the exception reaches RefreshJobInstances.
            var workSummaries = await _workSummaryController.GetUnfinishedWorkSummariesAsync();
            await _workSummaryController.PopulateWorkflowFileAvailabilityAndDownloadingStatusAsync(workSummaries);
            // Sync status is filled in on the new list before it is shown.
            await _syncStatusUpdater.RefreshSyncStatusAsync(workSummaries);
            var suggestions = await _workSummaryController.GetWorkflowSuggestionsAsync();
            var scheduledJobs = await _workSummaryController.GetWorkSummaryScheduledJobModels();

            HasResults = true;
            WorkSummaries = workSummaries;
            Suggestions = suggestions;
            ScheduledJobs = scheduledJobs;
        }

        private void ShowSyncResultAlert(ApiResultStatus result)
        {
            // Done shows nothing; known failures map to their own alerts and any other status to
            // the general one.
            switch (result)
            {
                case ApiResultStatus.Done:
                    return;
                case ApiResultStatus.NetworkError:
                    InvokeShowAlert((int)Alerts.NetworkError);
                    return;
                case ApiResultStatus.Timeout:
                    InvokeShowAlert((int)Alerts.NetworkTimeout);
                    return;
                case ApiResultStatus.SyncAlreadyInProgress:
                    InvokeShowAlert((int)Alerts.Syncing);
                    return;
                default:
                    InvokeShowAlert((int)Alerts.GeneralError);
                    return;
            }
        }

        private void Subscribe()
        {
            // Returns if already subscribed, so repeated Initialize or refresh calls add nothing.
            if (_subscriptions.Count > 0)
                return;

            _subscriptions.Add(_eventMessenger.Subscribe<DownloadProgressMessage>(m =>
            {
                // Local copy so the null check and the update see the same list.
                var workSummaries = WorkSummaries;
                if (workSummaries != null)
                    _workSummaryController.UpdateWorkSummariesForDownloadProgressMessage(workSummaries, m);
            }));
            _subscriptions.Add(_eventMessenger.Subscribe<SyncUploadMessage>(m =>
            {
                // Start-type messages only set the flag; any other type rereads the size, the
                // flag, syncing and row status from the upload controller, unawaited.
                if (m.MessageType == SyncUploadMessageType.Start || m.MessageType == SyncUploadMessageType.Started ||
                    m.MessageType == SyncUploadMessageType.JobInstanceSyncTaskStarted ||
                    m.MessageType == SyncUploadMessageType.ResourceUploadSyncTaskStarted)
                    IsSyncing = true;
                else
                    _ = UpdateSyncStatusAsync();
            }));
            _subscriptions.Add(_eventMessenger.Subscribe<SyncMessage>(m =>
            {
                // During a refresh the completion is left to the flag, so two refreshes never run
                // at once; otherwise a device-only refresh starts unawaited.
                if (m.MessageType == SyncMessageType.SyncComplete && IsRefreshing)
                    _refreshAgain = true;
                else if (m.MessageType == SyncMessageType.SyncComplete)
                    _ = RefreshJobInstances(false);
            }));
        }
    }
}
