/*
 * Gives the job details alert ids as integer constants taken from AlertType members. Because they
 * are consts, each value is fixed when compiled from the enum, and assemblies built against them
 * keep the inlined numbers until they are rebuilt. A constant's name here does not always match
 * the AlertType member it takes its value from; SystemNotSetup, for example, comes from
 * JobStartIsSyncing.
 */
namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// The job details alert ids under the names the RealWear app uses.
    /// </summary>
    public static class AlertsConstants
    {
        /// <summary>
        /// The cast keeps each constant equal to its AlertType member's integer, so a switch on
        /// either form picks the same case.
        /// </summary>
        public const int SetupErrorAlert = (int)AlertType.UnableToStartJobInstance;
        public const int JobDownloadFailed = (int)AlertType.UnableToDownloadJobInstance;
        public const int FailedStartAlert = (int)AlertType.UnableToStartJobVersionOutOfDate;
        public const int JobVersionNotAvailable = (int)AlertType.UnableToStartJobVersionNotAvailable;
        public const int WorkflowNotAvailable = (int)AlertType.UnableToStartJobWorkflowNotAvailable;
        public const int JobStillSyncing = (int)AlertType.UnableToStartJobSyncing;
        public const int JobReportStillSyncing = (int)AlertType.UnableToDownloadReportJobSyncing;
        public const int TransferJobFailedToRetrieveUserListAlert = (int)AlertType.UnableToTransferJob;
        public const int SystemNotSetup = (int)AlertType.JobStartIsSyncing;
        public const int ReportNotCachedAvailableToDownload = (int)AlertType.ReportNotDownloaded;
        public const int ReportFailedToDownload = (int)AlertType.ReportDownloadFailed;
        public const int DemoAccount = (int)AlertType.ReportDownloadFailedOnDemoAccount;
        public const int LargeWorkflow = (int)AlertType.DownloadSizeAlert;
        public const int AbandonJobStarted = (int)AlertType.AbandonReasonAlert;
        public const int AbandonJobInvalidReason = (int)AlertType.AbandonReasonInvalid;
        public const int AbandonJobAlertLastConfirmation = (int)AlertType.AbandonJobAlert;
    }
}
