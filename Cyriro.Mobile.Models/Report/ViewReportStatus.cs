namespace Cyriro.Mobile.Models.Report
{
    /// <summary>
    /// The report service leaves Unknown when the report opened, which the caller reads as
    /// Viewed; CantOpen and NoApplication are likewise one outcome.
    /// </summary>
    public enum ViewReportStatus
    {
        Viewed = 0,
        Unknown = Viewed,
        Cancelled = 1,
        Error = 2,
        InsufficientPermissions = 3,
        NotDownloaded = 4,
        NoApplication = 5,
        CantOpen = NoApplication
    }
}
