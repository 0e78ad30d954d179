namespace Cyriro.Mobile.Models
{
    /// <summary>
    /// ProcessedOnServer is the service-side name of Success.
    /// </summary>
    public enum WebCallSuccessStatus
    {
        Success = 0,
        ProcessedOnServer = Success,
        RequestFailed = 1,
        Cancelled = 2
    }
}
