/*
 * Backs the details screen of one workflow, optionally with one of its job instances or a
 * scheduled job. Initialize loads these models from the job and work summary controllers and
 * fetches a missing instance version once. It also reads the workflow file state and the upload
 * state, and subscribes to messenger messages that keep the download progress, sync state and
 * reload time current. The show flags and texts are computed from that state each time they are
 * read. Job actions share IsBusy as a gate, report problems through InvokeShowAlert with AlertType
 * ids and move on with InvokeNavigate. Dispose ends the subscriptions and cancels any running
 * background work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Report;
using Cyriro.Mobile.Models.Scheduler;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Enumerations;
using WorkfloPlus.Core.MessageTypes;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using GenericStrings = WorkfloPlus.Core.LocalizationStrings.Generic.GenericStrings;
using JobDetailsStrings = WorkfloPlus.Core.LocalizationStrings.JobDetails.JobDetails;
using ScheduleStrings = WorkfloPlus.Core.LocalizationStrings.Schedule.ScheduleStrings;
using TransferJobStrings = WorkfloPlus.Core.LocalizationStrings.TransferJob.TransferJobStrings;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// One job as opened from a list, a link or a restart: a workflow (JobId), optionally one of its
    /// job instances or a scheduled job. The screen downloads and unpacks the workflow version,
    /// starts a new job instance (linked to its scheduled task), resumes, abandons, transfers or
    /// restarts one, and opens its report. Alerts use the AlertType ids.
    /// </summary>
    public class JobDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Indexes of the details and comments tabs, for the host's tab control.
        /// </summary>
        public const int DetailsTab = 0;
        public const int CommentsTab = 1;
        /// <summary>
        /// The fewest characters, after trimming, that IsAbandonReasonValid accepts: "ok  " trims
        /// to 2 and fails, while "lost" passes.
        /// </summary>
        private const int MinAbandonReasonLength = 4;
        /// <summary>
        /// Event names sent through TrackEvent when an instance is started or abandoned.
        /// </summary>
        private const string AnalyticsJobStarted = "JobStartedEvent";
        private const string AnalyticsJobAbandoned = "JobAbandonedEvent";

        private readonly IJobController _jobController;
        private readonly IJobInstanceController _jobInstanceController;
        private readonly IUploadController _uploadController;
        private readonly IWorkSummaryController _workSummaryController;
        private readonly IScheduledJobController _scheduledJobController;
        private readonly ISyncScheduledJobsService _syncScheduledJobsService;
        private readonly ISyncController _syncController;
        private readonly IAppState _appState;
        private readonly IEventMessenger _eventMessenger;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IDateTimeFormatter _dateTimeFormatter;
        private readonly ILogger _logger;

        /// <summary>
        /// Messenger subscriptions, made once by Subscribe and disposed in Dispose. A non-empty
        /// list also marks that subscribing is already done.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// Version ids that Initialize has already asked the server for, so repeated loads of an
        /// instance whose version is missing ask only once. A cancelled request is removed again so
        /// the next load retries it.
        /// </summary>
        private readonly HashSet<Guid> _versionDownloadsTried = new HashSet<Guid>();
        /// <summary>
        /// The navigation of the last Initialize; later actions read JobId, Metadata and Title from
        /// it.
        /// </summary>
        private JobDetailsNavigation _navigation;
        private ScheduledJobModel _scheduledJob;
        /// <summary>
        /// The instance id this view model last initialised the job instance controller with, so
        /// InitializeJobInstanceControllerAsync does that work once per instance.
        /// </summary>
        private Guid? _controllerJobInstanceId;
        /// <summary>
        /// Non-null only while DownloadJobVersionAsync runs, so CancelVersionDownload and Dispose
        /// can stop the fetch.
        /// </summary>
        private CancellationTokenSource _versionDownloadCancellation;
        /// <summary>
        /// Non-null only while ProcessDownloadedFileAsync unpacks. IsProcessing reads it, so it
        /// also stops a second unpack from starting.
        /// </summary>
        private CancellationTokenSource _processingCancellation;
        private ReportDownloadStatus _reportStatus;
        /// <summary>
        /// True while Initialize runs. It drops overlapping loads that are not forced and keeps
        /// JobsUpdatedMessage from asking for a reload during a load.
        /// </summary>
        private bool _isLoading;
        private string _syncStatusText = string.Empty;
        private bool _hasPendingSyncTasks;
        private bool _isSyncing;
        private DateTime _jobUpdatedTime;
        private int _fileDownloadProgress;
        /// <summary>
        /// Starts as NotAvailable until RefreshVersionStatusAsync reads the real state of the
        /// workflow file.
        /// </summary>
        private JobVersionStatus _jobVersionStatus = JobVersionStatus.NotAvailable;

        public JobDetailsViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController,
            IJobController jobController, IJobInstanceController jobInstanceController, IUploadController uploadController,
            IWorkSummaryController workSummaryController, IScheduledJobController scheduledJobController,
            ISyncScheduledJobsService syncScheduledJobsService, ISyncController syncController, IAppState appState,
            IEventMessenger eventMessenger, IDateTimeProvider dateTimeProvider, IDateTimeFormatter dateTimeFormatter,
            ILogger logger) : base(analytics, autoSignoutController)
        {
            _jobController = jobController;
            _jobInstanceController = jobInstanceController;
            _uploadController = uploadController;
            _workSummaryController = workSummaryController;
            _scheduledJobController = scheduledJobController;
            _syncScheduledJobsService = syncScheduledJobsService;
            _syncController = syncController;
            _appState = appState;
            _eventMessenger = eventMessenger;
            _dateTimeProvider = dateTimeProvider;
            _dateTimeFormatter = dateTimeFormatter;
            _logger = logger;
        }

        public override string AnalyticsScreenName => "JobDetails";

        #region State

        public JobModel JobModel { get; private set; }

        public JobInstanceModel JobInstanceModel { get; private set; }

        public JobVersionStatus JobVersionStatus { get => _jobVersionStatus; private set => SetProperty(ref _jobVersionStatus, value); }

        public bool HasPendingSyncTasks { get => _hasPendingSyncTasks; private set => SetProperty(ref _hasPendingSyncTasks, value); }

        public bool IsSyncing { get => _isSyncing; private set => SetProperty(ref _isSyncing, value); }

        /// <summary>
        /// Set when the stored job list changed; the screen then loads the job again.
        /// </summary>
        public DateTime JobUpdatedTime { get => _jobUpdatedTime; private set => SetProperty(ref _jobUpdatedTime, value); }

        public int FileDownloadProgress { get => _fileDownloadProgress; private set => SetProperty(ref _fileDownloadProgress, value); }

        /// <summary>
        /// True once a job was found for the navigation's JobId; most buttons depend on it.
        /// </summary>
        public bool WorkflowAvailable => JobModel != null;
        private JobInstanceStatus? InstanceStatus => JobInstanceModel?.Status;

        /// <summary>
        /// NotStarted, Active and Paused count as open. Any other status of a loaded instance
        /// counts as finished, and with no instance loaded the job is neither open nor finished.
        /// </summary>
        private bool IsInstanceOpen => InstanceStatus == JobInstanceStatus.NotStarted ||
                                       InstanceStatus == JobInstanceStatus.Active ||
                                       InstanceStatus == JobInstanceStatus.Paused;

        private bool IsInstanceFinished => JobInstanceModel != null && !IsInstanceOpen;
        private bool IsProcessing => _processingCancellation != null;
        /// <summary>
        /// Starting or resuming needs the version on disk and no unpack running.
        /// </summary>
        private bool IsVersionReady => JobVersionStatus == JobVersionStatus.Available && !IsProcessing;
        /// <summary>
        /// A scheduled job's due date takes precedence over the instance's scheduled date.
        /// </summary>
        private DateTime? DueDate => _scheduledJob?.DueByDate ?? JobInstanceModel?.ScheduledDate;

        #endregion

        #region Show flags

        /// <summary>
        /// Start shows only when no instance is loaded; an open instance shows Resume instead.
        /// </summary>
        public bool ShowStartJobButton => WorkflowAvailable && JobInstanceModel == null && IsVersionReady;
        public bool ShowResumeJobButton => WorkflowAvailable && IsInstanceOpen && IsVersionReady;

        /// <summary>
        /// Download is offered for a workflow file that is not on disk, unless the instance is
        /// finished or an unpack is running.
        /// </summary>
        public bool ShowStartDownloadButton => WorkflowAvailable && !IsInstanceFinished && !IsProcessing &&
                                               JobVersionStatus == JobVersionStatus.NotDownloaded;

        public bool ShowCancelDownloadButton => WorkflowAvailable && JobVersionStatus == JobVersionStatus.Downloading;
        public bool ShowProcessingImage => IsProcessing || JobVersionStatus == JobVersionStatus.Downloading;

        /// <summary>
        /// Reports exist only for Completed or Archived instances. The button hides while a report
        /// downloads, and the cancel button takes its place.
        /// </summary>
        public bool ShowStartDownloadReport => (InstanceStatus == JobInstanceStatus.Completed ||
                                                InstanceStatus == JobInstanceStatus.Archived) &&
                                               _reportStatus != ReportDownloadStatus.Downloading;

        public bool ShowCancelDownloadReport => _reportStatus == ReportDownloadStatus.Downloading;
        public bool ShowAbandonJobButton => IsInstanceOpen;
        /// <summary>
        /// Restart needs a finished instance and also depends on the instance controller's
        /// DisableJobRestart setting.
        /// </summary>
        public bool ShowRestartJobButton => WorkflowAvailable && IsInstanceFinished && !_jobInstanceController.DisableJobRestart;

        /// <summary>
        /// Only a started instance is known to the server, so only it can be handed to someone else.
        /// </summary>
        public bool ShowTransferJobButton => InstanceStatus == JobInstanceStatus.Active || InstanceStatus == JobInstanceStatus.Paused;
        public bool ShowSyncStatus => HasPendingSyncTasks;
        public bool ShowSyncIcon => IsSyncing;
        /// <summary>
        /// The pending icon shows only while nothing is uploading; during uploads the syncing icon
        /// replaces it.
        /// </summary>
        public bool ShowSyncPendingIcon => HasPendingSyncTasks && !IsSyncing;
        public bool ShowScheduledDescription => !string.IsNullOrWhiteSpace(ScheduledJobDescription);
        public bool ShowAuthorText => !string.IsNullOrWhiteSpace(AuthorText);
        public bool ShowFileSizeText => JobModel?.JobVersionModel?.FileSizeInBytes > 0;
        public bool ShowTemplateText => WorkflowAvailable && JobInstanceModel != null;
        public bool ShowScheduledText => DueDate.HasValue;
        /// <summary>
        /// The assigned date takes the place of the scheduled date when a scheduled job has no due
        /// date.
        /// </summary>
        public bool ShowAssignedText => _scheduledJob != null && !DueDate.HasValue;

        /// <summary>
        /// Both times are converted to UTC before they are compared. A finished instance is never
        /// shown as overdue.
        /// </summary>
        public bool ShowOverdueFlag => DueDate.HasValue && !IsInstanceFinished &&
                                       DueDate.Value.ToUniversalTime() < _dateTimeProvider.GetCurrentDateTime().ToUniversalTime();

        public bool ShowComments => !string.IsNullOrWhiteSpace(CommentsText);
        public bool ShowDescription => !string.IsNullOrWhiteSpace(DescriptionText);
        public bool ShowAnyDescription => ShowDescription || ShowScheduledDescription;

        #endregion

        #region Texts

        public string JobDetailsTitleText => JobDetailsStrings.JobDetailsTitle;
        /// <summary>
        /// The first non-blank of the instance name, the scheduled job name, the navigation's title
        /// and the job name; empty when all of them are blank.
        /// </summary>
        public string TitleDisplayText => FirstNonEmpty(JobInstanceModel?.Name, _scheduledJob?.Name, _navigation?.Title, JobModel?.Name);
        public string VersionText => JobModel?.JobVersionModel?.Version ?? string.Empty;
        public string CommentsText => JobModel?.Comments ?? string.Empty;
        public string DescriptionText => JobModel?.JobVersionModel?.Description ?? string.Empty;
        public string ScheduledJobDescriptionTitleText => JobDetailsStrings.ScheduledJobDescriptionTitle;
        public string ScheduledJobDescription => _scheduledJob?.Description ?? string.Empty;
        public string AuthorText => JobModel?.JobVersionModel?.AuthorUserName ?? string.Empty;
        /// <summary>
        /// A missing size formats as "0B", and ShowFileSizeText hides it then.
        /// </summary>
        public string FileSizeText => FormatFileSize(JobModel?.JobVersionModel?.FileSizeInBytes ?? 0);
        public string TemplateText => JobModel?.Name ?? string.Empty;
        public string ScheduledText => FormatDate(DueDate);
        /// <summary>
        /// The scheduled job's last update time, or its creation time when it was never updated.
        /// </summary>
        public string ScheduledAssignedText => FormatDate(_scheduledJob?.Updated ?? _scheduledJob?.Created);
        public string SyncStatusText => _syncStatusText;
        public string DetailsTitleText => JobDetailsStrings.DetailsTitle;
        public string CommentsTitleText => JobDetailsStrings.CommentsTitle;
        public string DescriptionTitleText => JobDetailsStrings.DescriptionLabel;
        public string StartJobButtonText => JobDetailsStrings.StartJobButtonText;
        public string ResumeJobButtonText => JobDetailsStrings.ResumeJobButtonText;
        public string ViewReportButtonText => JobDetailsStrings.ViewReportButtonText;
        public string CancelButtonText => GenericStrings.Cancel;
        public string CancelDownloadButtonText => JobDetailsStrings.CancelDownload;
        public string DownloadJobButtonText => JobDetailsStrings.DownloadJob;
        public string AbandonJobButtonText => JobDetailsStrings.AbandonJobAlertTitle;
        public string RestartJobButtonText => JobDetailsStrings.RestartJobButtonText;
        public string TransferJobButtonText => TransferJobStrings.Title;

        /// <summary>
        /// The instance's state and when it last changed, the download progress, or the scheduled
        /// job's due date.
        /// </summary>
        public string GetStatusText()
        {
            // A running download takes precedence over the instance state. At 0 percent the plain
            // downloading text is shown, so a download that has just started has no "0%".
            if (JobVersionStatus == JobVersionStatus.Downloading)
            {
                return FileDownloadProgress > 0
                    ? string.Format(ScheduleStrings.DownloadingPercentage, FileDownloadProgress)
                    : ScheduleStrings.Downloading;
            }

            string status;
            // Both a null status (no instance loaded) and NotStarted fall through to the default
            // branch.
            switch (InstanceStatus)
            {
                case JobInstanceStatus.Active:
                    status = ScheduleStrings.StatusActive;
                    break;
                case JobInstanceStatus.Paused:
                    status = ScheduleStrings.StatusPaused;
                    break;
                case JobInstanceStatus.Completed:
                case JobInstanceStatus.Archived:
                    status = ScheduleStrings.StatusCompleted;
                    break;
                case JobInstanceStatus.Abandoned:
                    status = ScheduleStrings.StatusAbandoned;
                    break;
                default:
                    // No instance state and no scheduled job leave nothing to show.
                    if (_scheduledJob == null)
                        return string.Empty;
                    // A scheduled job with a due date reads StatusScheduled followed by the
                    // formatted due date; without one it reads StatusNotScheduled.
                    return DueDate.HasValue ? ScheduleStrings.StatusScheduled + " " + ScheduledText : ScheduleStrings.StatusNotScheduled;
            }

            // Reached only for a non-null instance status, so JobInstanceModel is set here.
            return status + " " + FormatDate(JobInstanceModel.LastUpdatedDate);
        }

        public IDictionary<string, string> GetViewStartTrackingEventProperties(string sourceScreen, JobDetailsNavigation navigation)
        {
            // A null navigation or missing ids become empty strings, so every key is always
            // present.
            return new Dictionary<string, string>
            {
                { "SourceScreen", sourceScreen ?? string.Empty },
                { "JobId", navigation?.JobId.ToString() ?? string.Empty },
                { "JobInstanceId", navigation?.JobInstanceId?.ToString() ?? string.Empty },
                { "ScheduledJobId", navigation?.ScheduledJobId ?? string.Empty }
            };
        }

        #endregion

        #region Loading

        /// <summary>
        /// Loads the job, its instance or scheduled job, the workflow file state and the sync state.
        /// A call while a load runs is dropped unless forced. A job instance of a version no longer
        /// stored asks the server for that version once; a downloaded workflow not yet unpacked is
        /// unpacked in the background.
        /// </summary>
        public async Task Initialize(JobDetailsNavigation navigation, bool force)
        {
            // With force the load runs even while another is in progress. Both loads then write
            // the same fields, and whichever finishes first clears _isLoading.
            if (navigation == null || (_isLoading && !force))
                return;

            // Subscribing runs only the first time, so repeated loads add no extra handlers.
            Subscribe();
            _isLoading = true;
            IsBusy = true;
            try
            {
                _navigation = navigation;
                // A navigation without an instance id clears any instance left from an earlier
                // load.
                JobInstanceModel = navigation.JobInstanceId.HasValue
                    ? await _jobController.GetJobInstanceByJobInstanceIdAsync(navigation.JobInstanceId.Value)
                    : null;

                // The navigation's scheduled job id is used first. Otherwise the instance's own
                // scheduled job is looked up, so an instance started from a schedule still shows
                // it.
                if (!string.IsNullOrEmpty(navigation.ScheduledJobId))
                    _scheduledJob = await _workSummaryController.ViewScheduledJobModel(navigation.ScheduledJobId);
                else if (!string.IsNullOrEmpty(JobInstanceModel?.ScheduledJobId))
                    _scheduledJob = await _workSummaryController.GetWorkSummaryScheduledJobModelByScheduledJobId(JobInstanceModel.ScheduledJobId);
                else
                    _scheduledJob = null;

                // An instance pins the version it was started with. With no instance, versionId is
                // null and the job's current version is loaded.
                var versionId = JobInstanceModel?.JobVersionId;
                JobModel = await _jobController.GetJobByJobIdAsync(navigation.JobId, versionId);
                // Runs only when the job exists but its pinned version is not stored. HashSet.Add
                // returns false for a version already tried, so each version is fetched at most
                // once per view model. The job is reloaded only after a successful fetch.
                if (JobModel != null && JobModel.JobVersionModel == null && versionId.HasValue &&
                    _versionDownloadsTried.Add(versionId.Value) && await DownloadJobVersionAsync(JobModel, versionId.Value))
                {
                    JobModel = await _jobController.GetJobByJobIdAsync(navigation.JobId, versionId);
                }

                // A zip already on disk but not yet unpacked reads as NotDownloaded. The unpack is
                // started without being awaited, so the load finishes first.
                await RefreshVersionStatusAsync();
                if (JobVersionStatus == JobVersionStatus.NotDownloaded && _jobController.WorkflowZipExists(JobModel.JobVersionModel.VersionId))
                    _ = ProcessDownloadedFileAsync();

                // Updates the upload state shown for the instance; with no instance it is cleared.
                await UpdateSyncStatusAsync();
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to load JobId=[{navigation.JobId}] JobInstanceId=[{navigation.JobInstanceId}]", ex);
                // Any exception during the load is logged and shown to the user as the
                // unable-to-start alert.
                InvokeShowAlert((int)AlertType.UnableToStartJobInstance);
            }
            finally
            {
                _isLoading = false;
                IsBusy = false;
            }

            // Raised after IsBusy clears, even when the load failed, so the host binds the screen
            // again from the current JobModel.
            RaisePropertyChanged(nameof(JobModel));
        }

        private async Task<bool> DownloadJobVersionAsync(JobModel job, Guid versionId)
        {
            // Stored in the field so that CancelVersionDownload can reach the token; the finally
            // block clears it.
            _versionDownloadCancellation = new CancellationTokenSource();
            try
            {
                return await _jobController.DownloadJobVersionAsync(job, versionId, _versionDownloadCancellation.Token);
            }
            catch (OperationCanceledException)
            {
                // A cancelled fetch is forgotten, so the next Initialize tries this version again.
                // Any other failure stays recorded and is not retried.
                _versionDownloadsTried.Remove(versionId);
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to download VersionId=[{versionId}] of JobId=[{job.JobId}]", ex);
                return false;
            }
            finally
            {
                _versionDownloadCancellation = null;
            }
        }

        private async Task RefreshVersionStatusAsync()
        {
            JobVersionStatus = await _jobController.WorkflowFileStatusAsync(JobModel);
            // Progress is kept only while a download runs; any other state resets it to 0.
            if (JobVersionStatus != JobVersionStatus.Downloading)
                FileDownloadProgress = 0;
        }

        /// <summary>
        /// Whether this instance's uploads are pending or running, and how much is left.
        /// </summary>
        private async Task UpdateSyncStatusAsync()
        {
            if (JobInstanceModel == null)
            {
                _syncStatusText = string.Empty;
                HasPendingSyncTasks = false;
                IsSyncing = false;
                return;
            }

            var jobInstanceId = JobInstanceModel.JobInstanceId;
            var summary = await _uploadController.GetSyncTaskSummaryForJobInstanceIdAsync(jobInstanceId);
            var size = await _uploadController.GetOutstandingSyncTasksFileSizeForJobInstanceIdAsync(jobInstanceId);
            // The active counts decide whether the instance is syncing, and the total counts
            // decide whether anything is pending, so tasks that are queued but not running show
            // the pending icon.
            var syncing = summary.ActiveJobInstanceSyncTasks + summary.ActiveResourceUploadSyncTasks > 0;

            // For example, 1536 outstanding bytes give "1.5KB" followed by the remaining or
            // pending text.
            _syncStatusText = FormatFileSize(size) + (syncing ? GenericStrings.DataRemaining : GenericStrings.DataPending);
            IsSyncing = syncing;
            HasPendingSyncTasks = summary.NumJobInstanceSyncTasks + summary.NumResourceUploadSyncTasks > 0;
        }

        private void Subscribe()
        {
            // Runs once per view model; Dispose empties the list.
            if (_subscriptions.Count > 0)
                return;

            _subscriptions.Add(_eventMessenger.Subscribe<DownloadProgressMessage>(m => _ = HandleDownloadProgressAsync(m)));
            _subscriptions.Add(_eventMessenger.Subscribe<SyncUploadMessage>(m => _ = HandleSyncUploadAsync(m)));
            // A change to the job list only moves JobUpdatedTime forward, for the host to call
            // Initialize again. The change is ignored during a load, so a load cannot trigger
            // another load.
            _subscriptions.Add(_eventMessenger.Subscribe<JobsUpdatedMessage>(m =>
            {
                if (!_isLoading)
                    JobUpdatedTime = _dateTimeProvider.GetCurrentDateTime();
            }));
        }

        private async Task HandleDownloadProgressAsync(DownloadProgressMessage message)
        {
            var version = JobModel?.JobVersionModel;
            // Messages for other jobs or versions are ignored, and nothing is tracked while no
            // version is loaded.
            if (version == null || message.JobId != JobModel.JobId || message.VersionId != version.VersionId)
                return;

            try
            {
                switch (message.DownloadStatus)
                {
                    // Both in-progress statuses set the percentage, truncated to an int, so 42.9
                    // gives 42. With the error flag set, every status except Cancelled falls
                    // through to the failure branch.
                    case FileDownloadStatus.InProgress when !message.HasError:
                    case FileDownloadStatus.Downloading when !message.HasError:
                        JobVersionStatus = JobVersionStatus.Downloading;
                        FileDownloadProgress = (int)message.PercentComplete;
                        break;
                    // A finished download still has to be unpacked before the version becomes
                    // Available.
                    case FileDownloadStatus.Finished when !message.HasError:
                    case FileDownloadStatus.Completed when !message.HasError:
                        FileDownloadProgress = 100;
                        await ProcessDownloadedFileAsync();
                        break;
                    // A cancelled download shows no alert, whether or not an error was flagged.
                    case FileDownloadStatus.Cancelled:
                        await RefreshVersionStatusAsync();
                        break;
                    default:
                        // A failed download is logged, the real file state is read back, and the
                        // user is alerted.
                        _logger.Warn($"Download of JobId=[{message.JobId}] VersionId=[{message.VersionId}] failed: {message.ErrorMessage}");
                        await RefreshVersionStatusAsync();
                        InvokeShowAlert((int)AlertType.UnableToDownloadJobInstance);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to handle a workflow download message", ex);
            }
        }

        private async Task HandleSyncUploadAsync(SyncUploadMessage message)
        {
            // A message with Guid.Empty applies to every instance; any other message must match
            // this instance's id.
            if (JobInstanceModel == null || (message.JobInstanceId != Guid.Empty && message.JobInstanceId != JobInstanceModel.JobInstanceId))
                return;

            try
            {
                await UpdateSyncStatusAsync();
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to refresh the sync status", ex);
            }
        }

        /// <summary>
        /// Unpacks the downloaded workflow zip off the calling thread; CancelDownloadedFileProcessing
        /// stops it, and a later load starts it again.
        /// </summary>
        private async Task ProcessDownloadedFileAsync()
        {
            // The job is captured so that a reload of JobModel during the unpack cannot change
            // which version is unpacked or logged.
            var job = JobModel;
            // A running unpack or a missing version makes this call return at once.
            if (IsProcessing || job?.JobVersionModel == null)
                return;

            // A local copy is kept after the field is cleared, so the code below can tell a cancel
            // from a failure.
            var cancellation = new CancellationTokenSource();
            _processingCancellation = cancellation;
            // ShowProcessingImage is computed from the field, so its change is raised by hand
            // before and after the unpack.
            RaisePropertyChanged(nameof(ShowProcessingImage));
            var processed = false;
            try
            {
                // Task.Run keeps the unpack off the calling thread, and the token lets
                // CancelDownloadedFileProcessing and Dispose stop it.
                processed = await Task.Run(() => _jobController.ProcessDownloadedWorkflowFile(job.JobId, job.JobVersionModel.VersionId, cancellation.Token));
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to unpack the workflow of JobId=[{job.JobId}]", ex);
            }
            finally
            {
                // Cleared before the status refresh so that IsVersionReady can turn true.
                _processingCancellation = null;
            }

            // After disposal there is no refresh and no alert.
            if (!_disposed)
            {
                await RefreshVersionStatusAsync();
                RaisePropertyChanged(nameof(ShowProcessingImage));
                // A cancelled unpack ends quietly; any other failure alerts the user.
                if (!processed && !cancellation.IsCancellationRequested)
                    InvokeShowAlert((int)AlertType.UnableToDownloadJobInstance);
            }
        }

        #endregion

        #region Download

        /// <summary>
        /// Versions above AppConstants.AutoDownloadSizeLimitInMb ask first (DownloadSizeAlert),
        /// whose OK calls StartDownloadAsync.
        /// </summary>
        public async Task StartDownloadWithSizeCheckAsync()
        {
            // IsBusy blocks a download while a job action is running.
            if (IsBusy || JobModel?.JobVersionModel == null)
                return;

            // The limit is in MB and is converted to bytes here. For example, with a limit of 50,
            // a 60 MB version asks first.
            if (JobModel.JobVersionModel.FileSizeInBytes > AppConstants.AutoDownloadSizeLimitInMb * 1024 * 1024)
            {
                InvokeShowAlert((int)AlertType.DownloadSizeAlert);
                return;
            }

            await StartDownloadAsync();
        }

        public async Task StartDownloadAsync()
        {
            if (IsBusy || JobModel?.JobVersionModel == null)
                return;

            try
            {
                // The status is set before the call so that the screen shows the download at once;
                // the progress messages take over from there.
                FileDownloadProgress = 0;
                JobVersionStatus = JobVersionStatus.Downloading;
                await _jobController.StartWorkflowFileDownloadingAsync(JobModel);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to start the download of JobId=[{JobModel.JobId}]", ex);
                // On failure the real file state is read back so the buttons match it.
                await RefreshVersionStatusAsync();
                InvokeShowAlert((int)AlertType.UnableToDownloadJobInstance);
            }
        }

        public async Task CancelDownloadAsync()
        {
            if (JobModel?.JobVersionModel == null)
                return;

            try
            {
                await _jobController.CancelWorkflowFileDownloadAsync(JobModel);
                // The file state is read back after cancelling, which also resets the progress.
                await RefreshVersionStatusAsync();
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to cancel the download of JobId=[{JobModel.JobId}]", ex);
            }
        }

        /// <summary>
        /// Stops fetching the details of the instance's version from the server.
        /// </summary>
        public void CancelVersionDownload()
        {
            // Cancelling makes DownloadJobVersionAsync forget the version, so a later load asks
            // for it again.
            _versionDownloadCancellation?.Cancel();
        }

        /// <summary>
        /// Stops a running unpack; ProcessDownloadedFileAsync then ends without an alert.
        /// </summary>
        public void CancelDownloadedFileProcessing()
        {
            _processingCancellation?.Cancel();
        }

        #endregion

        #region Job actions

        /// <summary>
        /// Starts a new job instance of the job's current version and opens it. A null name means
        /// none was chosen yet: with job naming on, the name is asked for (JobNameAlert) and this is
        /// called again with it; a blank name takes the job's name. A scheduled job's instance is
        /// linked to its next open task. Metadata defaults to the navigation's.
        /// </summary>
        public async Task CreateNewJobInstanceAsync(string name = null, Dictionary<string, string> metadata = null)
        {
            if (IsBusy || _navigation == null)
                return;

            // No instance can start while sync data is downloading.
            if (_appState.IsSyncDownloadInProgress)
            {
                InvokeShowAlert((int)AlertType.JobStartIsSyncing);
                return;
            }

            // With a null name and naming on, the user is asked for a name. The alert's answer
            // calls back with a non-null name, so the user is asked only once.
            if (name == null && _jobInstanceController.EnableJobNaming)
            {
                InvokeShowAlert((int)AlertType.JobNameAlert);
                return;
            }

            IsBusy = true;
            try
            {
                // Loads the job's current version, without the instance pin, to compare it with
                // the version on screen.
                var job = await _jobController.GetJobByJobIdAsync(_navigation.JobId, null);
                if (job == null)
                {
                    InvokeShowAlert((int)AlertType.UnableToStartJobWorkflowNotAvailable);
                    return;
                }

                // A newer version than the one shown, or a job list older than the team allows,
                // must be updated first; the alert's Update runs SyncJobsAsync.
                if (job.JobVersionModel?.VersionId != JobModel?.JobVersionModel?.VersionId || IsJobListOutOfDate())
                {
                    InvokeShowAlert((int)AlertType.UnableToStartJobVersionOutOfDate);
                    return;
                }

                // The file status is read again here rather than taken from JobVersionStatus, in
                // case the file changed since the screen loaded.
                if (await _jobController.WorkflowFileStatusAsync(job) != JobVersionStatus.Available)
                {
                    InvokeShowAlert((int)AlertType.UnableToStartJobVersionNotAvailable);
                    return;
                }

                // The task decides the scheduled job link: without an open task the instance is
                // not linked, even when a scheduled job was loaded.
                var task = NextOpenScheduledTask();
                var scheduledJobId = task != null ? _scheduledJob.JobId : null;
                var jobInstance = await _jobController.CreateJobInstanceAsync(job, name, scheduledJobId, task?.TaskId,
                    metadata ?? _navigation.Metadata);
                if (jobInstance == null)
                {
                    InvokeShowAlert((int)AlertType.UnableToStartJobInstance);
                    return;
                }

                // The task is marked as started with this instance's id and posted to the server
                // only after the instance exists.
                if (task != null)
                {
                    await _scheduledJobController.StartScheduledTaskModelAsync(scheduledJobId, task.TaskId, jobInstance.JobInstanceId.ToString());
                    await _syncScheduledJobsService.ScheduledTaskUpdated(jobInstance.JobInstanceId);
                }

                TrackEvent(AnalyticsJobStarted, new Dictionary<string, string>
                {
                    { "JobId", job.JobId.ToString() },
                    { "JobInstanceId", jobInstance.JobInstanceId.ToString() }
                });
                // Opens the running job; InJobViewModel starts the new instance from its id.
                InvokeNavigate<InJobViewModel>(jobInstance.JobInstanceId);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to start a job instance of JobId=[{_navigation.JobId}]", ex);
                // Any exception, including from the scheduled task update, is logged and shown as
                // the unable-to-start alert.
                InvokeShowAlert((int)AlertType.UnableToStartJobInstance);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void ResumeJobInstance()
        {
            // Only open instances resume. A version that is missing or still unpacking alerts
            // instead of opening.
            if (IsBusy || !IsInstanceOpen)
                return;

            if (!IsVersionReady)
            {
                InvokeShowAlert((int)AlertType.UnableToStartJobVersionNotAvailable);
                return;
            }

            InvokeNavigate<InJobViewModel>(JobInstanceModel.JobInstanceId);
        }

        /// <summary>
        /// Opens the screen again for a new instance of the same job.
        /// </summary>
        public void HandleRestartJob()
        {
            if (IsBusy || _navigation == null)
                return;

            // A fresh navigation with no instance id and empty metadata shows the start button
            // again for the same job.
            InvokeNavigate<JobDetailsViewModel>(new JobDetailsNavigation
            {
                JobId = _navigation.JobId,
                Metadata = new Dictionary<string, string>()
            });
        }

        /// <summary>
        /// Asks for a reason (AbandonReasonAlert) when the team requires one, otherwise for a last
        /// confirmation (AbandonJobAlert); both end in ConfirmAbandonJobInstanceAsync.
        /// </summary>
        public void AbandonJobInstance()
        {
            if (IsBusy || !IsInstanceOpen)
                return;

            // RequiresAbandonReason comes from the instance controller's settings and picks which
            // of the two alerts is shown.
            InvokeShowAlert(_jobInstanceController.RequiresAbandonReason
                ? (int)AlertType.AbandonReasonAlert
                : (int)AlertType.AbandonJobAlert);
        }

        public bool IsAbandonReasonValid(string reason)
        {
            // Only the trimmed length counts, so "  abc " has 3 characters and fails.
            return !string.IsNullOrWhiteSpace(reason) && reason.Trim().Length >= MinAbandonReasonLength;
        }

        /// <summary>
        /// True once the instance (and its scheduled task) is abandoned.
        /// </summary>
        public async Task<bool> ConfirmAbandonJobInstanceAsync(string reason)
        {
            if (IsBusy || !IsInstanceOpen)
                return false;

            // When no reason is required, any text passes, null included. The reason is trimmed
            // before it is saved.
            if (_jobInstanceController.RequiresAbandonReason && !IsAbandonReasonValid(reason))
            {
                InvokeShowAlert((int)AlertType.AbandonReasonInvalid);
                return false;
            }

            IsBusy = true;
            try
            {
                // The controller has to hold this instance before AbandonAsync; the helper
                // initialises it once per instance.
                await InitializeJobInstanceControllerAsync();
                // A false result returns without touching the scheduled task.
                if (!await _jobInstanceController.AbandonAsync(reason?.Trim()))
                    return false;

                var instance = JobInstanceModel;
                // The linked scheduled task is abandoned as well, and its new state is posted to
                // the server.
                if (!string.IsNullOrEmpty(instance.ScheduledJobId) && !string.IsNullOrEmpty(instance.ScheduledTaskId))
                {
                    await _scheduledJobController.AbandonScheduledTaskModelAsync(instance.ScheduledJobId, instance.ScheduledTaskId);
                    await _syncScheduledJobsService.ScheduledTaskUpdated(instance.JobInstanceId);
                }

                TrackEvent(AnalyticsJobAbandoned, new Dictionary<string, string>
                {
                    { "JobId", instance.JobId.ToString() },
                    { "JobInstanceId", instance.JobInstanceId.ToString() }
                });
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to abandon JobInstanceId=[{JobInstanceModel?.JobInstanceId}]", ex);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the users of the workflow and opens the transfer screen with everyone but the
        /// signed-in user; an instance still uploading cannot be transferred yet.
        /// </summary>
        public async Task TransferJobAsync()
        {
            if (IsBusy || JobInstanceModel == null)
                return;

            IsBusy = true;
            try
            {
                var jobInstanceId = JobInstanceModel.JobInstanceId;
                // A transfer waits until all local data of the instance has uploaded.
                if (!await _uploadController.HasJobInstanceSynchronizedAsync(jobInstanceId))
                {
                    InvokeShowAlert((int)AlertType.UnableToStartJobSyncing);
                    return;
                }

                var result = await _jobController.GetUsersForWorkflowAsync(JobInstanceModel.JobId);
                // Anything other than Success with a user list counts as a failure.
                if (result?.Item1 != WebCallSuccessStatus.Success || result.Item2 == null)
                {
                    InvokeShowAlert((int)AlertType.UnableToTransferJob);
                    return;
                }

                var userId = _appState.GetUserId();
                // The signed-in user is left out, and the rest are sorted by username, ignoring
                // case, in the current culture.
                IList<User> users = result.Item2
                    .Where(u => u.UserId != userId)
                    .OrderBy(u => u.Username, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
                InvokeNavigate<TransferJobViewModel>(new Tuple<Guid, IList<User>>(jobInstanceId, users));
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to get the users of JobId=[{JobInstanceModel?.JobId}]", ex);
                InvokeShowAlert((int)AlertType.UnableToTransferJob);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Downloads the completed instance's report and opens it; only a synchronised instance has
        /// a report.
        /// </summary>
        public async Task StartDownloadReportAsync()
        {
            // Guarded by _reportStatus rather than IsBusy, so a report download does not block the
            // job buttons.
            if (JobInstanceModel == null || _reportStatus == ReportDownloadStatus.Downloading)
                return;

            try
            {
                await InitializeJobInstanceControllerAsync();
                // Accounts that cannot download reports get the demo-account alert.
                if (!_jobInstanceController.CanReportsBeDownloaded())
                {
                    InvokeShowAlert((int)AlertType.ReportDownloadFailedOnDemoAccount);
                    return;
                }

                // A report needs the instance's data fully uploaded first.
                if (!await _uploadController.HasJobInstanceSynchronizedAsync(JobInstanceModel.JobInstanceId))
                {
                    InvokeShowAlert((int)AlertType.UnableToDownloadReportJobSyncing);
                    return;
                }

                SetReportStatus(ReportDownloadStatus.Downloading);
                var status = await _jobInstanceController.ViewReportAsync();
                // NoApplication counts as downloaded, because the file arrived even though nothing
                // can open it. Every other result lets the user try again.
                SetReportStatus(status == ViewReportStatus.Viewed || status == ViewReportStatus.NoApplication
                    ? ReportDownloadStatus.Downloaded
                    : ReportDownloadStatus.NotDownloaded);

                switch (status)
                {
                    case ViewReportStatus.Viewed:
                    case ViewReportStatus.Cancelled:
                        break;
                    case ViewReportStatus.NoApplication:
                        InvokeShowAlert((int)AlertType.NoFileHandler);
                        break;
                    case ViewReportStatus.InsufficientPermissions:
                        InvokeShowAlert((int)AlertType.ReportDownloadFailedOnDemoAccount);
                        break;
                    case ViewReportStatus.NotDownloaded:
                        InvokeShowAlert((int)AlertType.ReportNotDownloaded);
                        break;
                    default:
                        InvokeShowAlert((int)AlertType.ReportDownloadFailed);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to download the report of JobInstanceId=[{JobInstanceModel?.JobInstanceId}]", ex);
                SetReportStatus(ReportDownloadStatus.NotDownloaded);
                InvokeShowAlert((int)AlertType.ReportDownloadFailed);
            }
        }

        public void CancelDownloadReport()
        {
            // Only a running download can be cancelled; the status is then set from the result
            // that ViewReportAsync returns.
            if (_reportStatus == ReportDownloadStatus.Downloading)
                _jobInstanceController.CancelReportViewing();
        }

        /// <summary>
        /// Refreshes the job list from the server (the Update of the out-of-date alert).
        /// </summary>
        public async Task SyncJobsAsync()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                var result = await _syncController.SynchronizeJobListAsync();
                // A sync already in progress gets the same alert as a start during sync. Other
                // failures are only logged.
                if (result == ApiResultStatus.SyncAlreadyInProgress)
                    InvokeShowAlert((int)AlertType.JobStartIsSyncing);
                else if (result != ApiResultStatus.Done)
                    _logger.Warn($"Updating the job list failed: {result}");
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to update the job list", ex);
            }
            finally
            {
                IsBusy = false;
            }

            // Set even when the update failed, so the host reloads and the version checks read the
            // current list.
            JobUpdatedTime = _dateTimeProvider.GetCurrentDateTime();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the subscriptions stops messenger callbacks reaching a disposed
                // screen, and any pending background work is cancelled.
                _subscriptions.ForEach(s => s.Dispose());
                _subscriptions.Clear();
                _versionDownloadCancellation?.Cancel();
                _processingCancellation?.Cancel();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The instance controller acts on the instance it was initialised with (abandon, report).
        /// </summary>
        private async Task InitializeJobInstanceControllerAsync()
        {
            var jobInstanceId = JobInstanceModel.JobInstanceId;
            // On the first call the stored id is null, so the controller is always initialised
            // then.
            if (_controllerJobInstanceId == jobInstanceId)
                return;

            await _jobInstanceController.Initialize(jobInstanceId);
            _controllerJobInstanceId = jobInstanceId;
        }

        private ScheduledTask NextOpenScheduledTask()
        {
            var jobId = _navigation.JobId.ToString();
            // Open tasks have no client job yet and are neither complete nor abandoned. A task
            // whose ArtifactId equals this JobId, in any case, sorts first; otherwise the first
            // open task in list order is taken.
            return _scheduledJob?.Tasks?
                .Where(t => string.IsNullOrEmpty(t.ClientJobId) && t.State != ScheduledTaskState.Complete && t.State != ScheduledTaskState.Abandon)
                .OrderByDescending(t => string.Equals(t.ArtifactId, jobId, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
        }

        /// <summary>
        /// The team's WorkflowUpdateLapsedTime (days; 0 = no limit) bounds how old the job list may
        /// be when a job starts.
        /// </summary>
        private bool IsJobListOutOfDate()
        {
            var lapsedDays = _jobInstanceController.WorkflowUpdateLapsedTime;
            // For example, with 7 days set and the list last updated 8 days ago, the start is
            // refused.
            return lapsedDays > 0 &&
                   _dateTimeProvider.GetCurrentDateTime() - _jobController.GetJobsLastUpdatedDate() > TimeSpan.FromDays(lapsedDays);
        }

        private void SetReportStatus(ReportDownloadStatus status)
        {
            // ShowStartDownloadReport is computed from the field, so its change is raised by hand.
            _reportStatus = status;
            RaisePropertyChanged(nameof(ShowStartDownloadReport));
        }

        private string FormatDate(DateTime? utcDate)
        {
            // The date is converted to UTC and formatted relative to the device's current time in
            // the UI culture.
            return utcDate.HasValue
                ? _dateTimeFormatter.PartialDateShortTime(utcDate.Value.ToUniversalTime(), DateTimeOffset.Now, CultureInfo.CurrentUICulture)
                : string.Empty;
        }

        private static string FirstNonEmpty(params string[] texts)
        {
            return texts.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t)) ?? string.Empty;
        }

        /// <summary>
        /// Base-1024 size with one decimal, e.g. 1536 gives "1.5KB".
        /// </summary>
        internal static string FormatFileSize(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            // A negative size shows as "0B".
            double size = Math.Max(bytes, 0);
            var unit = 0;
            // Division stops at TB, so larger sizes stay in TB. For example, 5,242,880 bytes
            // divide twice to 5 and give "5MB".
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            // The current culture picks the decimal mark, so a culture that uses a comma shows
            // "1,5KB".
            return Math.Round(size, 1).ToString(CultureInfo.CurrentCulture) + units[unit];
        }
    }
}
