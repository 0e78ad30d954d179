namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// Alert ids of the job details screen (phone names; AlertsConstants gives the RealWear names
    /// of the same ids).
    /// </summary>
    public enum AlertType
    {
        UnableToStartJobInstance = 1,
        UnableToDownloadJobInstance = 2,
        UnableToStartJobVersionOutOfDate = 3,
        UnableToStartJobVersionNotAvailable = 4,
        UnableToStartJobWorkflowNotAvailable = 5,
        UnableToStartJobSyncing = 6,
        UnableToDownloadReportJobSyncing = 7,
        UnableToTransferJob = 8,
        JobStartIsSyncing = 9,
        ReportNotDownloaded = 10,
        ReportDownloadFailed = 11,
        ReportDownloadFailedOnDemoAccount = 12,
        JobNameAlert = 13,
        AbandonReasonAlert = 14,
        AbandonJobAlert = 15,
        DownloadSizeAlert = 16,
        NoFileHandler = 17,
        AbandonReasonInvalid = 18
    }
}
