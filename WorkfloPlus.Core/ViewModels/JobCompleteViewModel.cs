/*
 * Backs the screen shown after a job instance is finished. Initialize loads the instance through
 * the job instance controller and its job definition through the job controller, then records a
 * completion analytics event. From there the user can restart the workflow, start a fresh instance
 * of the same job, return to the dashboard, or download the instance's report. Most actions return
 * early while IsBusy is set, and results reach the view only as navigation requests or numeric
 * alert ids passed to InvokeShowAlert. Initialize must succeed before creating an instance or
 * downloading a report, since both read the loaded instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Analytics;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Report;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.Enumerations;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels
{
    public class JobCompleteViewModel : BaseViewModel
    {
        #region Analytics Constants

        /// <summary>
        /// Event name and property keys for the dictionary sent with TrackEvent once Initialize
        /// succeeds.
        /// </summary>
        private const string AnalyticsJobCompleted = "JobCompletedEvent";
        private const string AnalyticsJobId = "JobId";
        private const string AnalyticsJobInstanceId = "JobInstanceId";

        #endregion
        
        #region Alert Constants

        /// <summary>
        /// Alert ids handed to InvokeShowAlert; the branches below choose between alerts only by
        /// these integers, so the values must stay distinct.
        /// </summary>
        public const int ShowUnableToCreateInstanceAlertId = 1;
        public const int ShowDataStillSyncingForReportAlertId = 2;
        public const int ShowNewJobInstanceNameAlertId = 3;
        public const int ReportDownloadFailedId = 4;
        public const int ReportDownloadNotEnabledOnDemoAlertId = 5;
        public const int WorkflowNotAvailableAlertId = 6;
        public const int DownloadReportNoApplicationToOpen = 7;

        #endregion
        
        #region Properties

        public override string AnalyticsScreenName => "JobComplete";

        public string JobInstanceName => _jobInstanceModel.Name;
        public string JobName => _jobModel?.Name;

        /// <summary>
        /// Follows the report download for the view: Downloading while ViewReportAsync runs, then
        /// Downloaded or NotDownloaded depending on its result.
        /// </summary>
        private ReportDownloadStatus _downloadStatus;
        public ReportDownloadStatus DownloadStatus {
            get => _downloadStatus;
            set => SetProperty(ref _downloadStatus, value);
        }

        /// <summary>
        /// Pass-throughs read from the job instance controller on every access rather than cached
        /// here.
        /// </summary>
        public bool EnableJobNaming => _jobInstanceController.EnableJobNaming;
        public bool DisableJobRestart => _jobInstanceController.DisableJobRestart;

        #endregion
        
        #region Constructors

        /// <summary>
        /// Set by Initialize; _jobInstanceModel stays null until controller initialisation
        /// succeeds, and CreateNewJobInstanceAsync and HandleDownloadReport read it without a
        /// check.
        /// </summary>
        private JobModel _jobModel;
        private JobInstanceModel _jobInstanceModel;

        private readonly IJobController _jobController;
        private readonly IJobInstanceController _jobInstanceController;
        private readonly ILogger _logger;
        private readonly IUploadController _uploadController;

        public JobCompleteViewModel(IAnalytics analytics,
            IJobController jobController, 
            IJobInstanceController jobInstanceController, 
            ILogger logger,
            IAutoSignoutController autoSignoutController,
            IUploadController uploadController) : base(analytics, autoSignoutController)
        {
            _jobController = jobController;
            _jobInstanceController = jobInstanceController;
            _logger = logger;
            _uploadController = uploadController;
        }

        #endregion
        
        #region Public Functions

        public async Task Initialize(Guid jobInstanceId)
        {
            try
            {
                // Set before awaiting so handlers that check IsBusy ignore input while loading;
                // the finally block clears it even if a controller call throws.
                IsBusy = true;
                
                var initSuccess = await _jobInstanceController.Initialize(jobInstanceId);

                if (initSuccess)
                {
                    _jobInstanceModel = _jobInstanceController.JobInstanceModel;
                    // _jobModel stays null if initialisation fails or the job is no longer
                    // available, so JobName and HandleRestartJob check it.
                    _jobModel = await _jobController.GetJobByJobIdAsync(_jobInstanceModel.JobId, _jobInstanceModel.JobVersionId);

                    // Tracked only when controller initialisation succeeds, since _jobInstanceModel
                    // is not set otherwise; the finally block still clears IsBusy.
                    TrackEvent(AnalyticsJobCompleted, new Dictionary<string, string>
                    {
                        {AnalyticsJobId, _jobInstanceModel.JobId.ToString()},
                        {AnalyticsJobInstanceId, _jobInstanceModel.JobInstanceId.ToString()}
                    });
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void HandleRestartJob()
        {
            // Restarting opens the job details screen with the loaded job's id rather than
            // creating an instance directly; a missing job shows WorkflowNotAvailableAlertId
            // instead.
            if (IsBusy)
            {
                return;
            }

            if (_jobModel == null)
            {
                InvokeShowAlert(WorkflowNotAvailableAlertId);
                return;
            }

            var restartJobPayload = new JobDetailsNavigation()
            {
                JobId = _jobModel.JobId
            };
            
            InvokeNavigate<JobDetailsViewModel>(restartJobPayload);
        }

        public void HandleNavigateToDashboard()
        {
            if (IsBusy)
            {
                return;
            }
            
            // IsBusy is raised only around the synchronous navigate call, guarding against
            // re-entry during it.
            IsBusy = true;
            
            InvokeNavigate<LandingViewModel>();
            
            IsBusy = false;
        }
        
        /// <summary>
        /// Fetches the job again instead of using _jobModel, so a job that became unavailable after
        /// Initialize is caught here; jobInstanceName may be null and is passed unchanged to
        /// CreateJobInstanceAsync.
        /// </summary>
        public async Task CreateNewJobInstanceAsync(string jobInstanceName = null)
        {
            if (IsBusy)
            {
                return;
            }
            try
            {
                IsBusy = true;
                
                var job = await _jobController.GetJobByJobIdAsync(_jobInstanceModel.JobId, _jobInstanceModel.JobVersionId);

                if (job == null)
                {
                    InvokeShowAlert(WorkflowNotAvailableAlertId);
                    return;
                }
                
                var jobInstance = 
                    await _jobController.CreateJobInstanceAsync(job, jobInstanceName);

                // A created instance opens the in-job screen by its id; otherwise the
                // unable-to-create alert is shown. Both early returns still run the finally block,
                // clearing IsBusy.
                if (!(jobInstance is null))
                {
                    InvokeNavigate<InJobViewModel>(jobInstance.JobInstanceId);
                    return;
                }
                
                InvokeShowAlert(ShowUnableToCreateInstanceAlertId);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Checks run in order, permission first and then whether this instance has synchronised,
        /// before any download starts. IsBusy is checked but not set here, so this method does not
        /// block a second call while ViewReportAsync is pending.
        /// </summary>
        public async Task HandleDownloadReport()
        {
            if (IsBusy)
            {
                return;
            }

            if (!_jobInstanceController.CanReportsBeDownloaded())
            {
                _logger.Info($"Report download is missing required permission");
                InvokeShowAlert(ReportDownloadNotEnabledOnDemoAlertId);
                return;
            }

            if (!await _uploadController.HasJobInstanceSynchronizedAsync(_jobInstanceModel.JobInstanceId))
            {
                InvokeShowAlert(ShowDataStillSyncingForReportAlertId);
                return;
            }

            _logger.Info($"Starting report download");
            
            // Set before the await so the view can show progress for the whole call.
            DownloadStatus = ReportDownloadStatus.Downloading;
            var viewReportStatus = await _jobInstanceController.ViewReportAsync();
            
            switch (viewReportStatus)
            {
                case ViewReportStatus.Viewed:
                    _logger.Info($"Report successfully downloaded");
                    DownloadStatus = ReportDownloadStatus.Downloaded;
                    break;
                // A cancelled view resets the status with no alert.
                case ViewReportStatus.Cancelled:
                    _logger.Info($"Report failed to download");
                    DownloadStatus = ReportDownloadStatus.NotDownloaded;
                    break;
                // The report counts as downloaded even though nothing could open it, so the status
                // is Downloaded alongside an alert.
                case ViewReportStatus.NoApplication:
                    _logger.Info($"No application able to open report");
                    DownloadStatus = ReportDownloadStatus.Downloaded;
                    InvokeShowAlert(DownloadReportNoApplicationToOpen);
                    break;
                // Any other status is treated as a failure and shows the download-failed alert.
                default:
                    _logger.Info($"Report failed to download");
                    DownloadStatus = ReportDownloadStatus.NotDownloaded;
                    InvokeShowAlert(ReportDownloadFailedId);
                    break;
            }
        }
        
        /// <summary>
        /// Not guarded by IsBusy, so it can run while HandleDownloadReport is awaiting; it only
        /// asks the controller to stop viewing, and DownloadStatus changes only in
        /// HandleDownloadReport's switch.
        /// </summary>
        public void CancelReportDownload()
        {
            _logger.Info($"Attempting to cancel report download");
            _jobInstanceController.CancelReportViewing();
        }
        #endregion

    }
}
