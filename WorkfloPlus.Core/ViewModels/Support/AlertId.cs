namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// Alert ids of the splash screen.
    /// </summary>
    public enum AlertId
    {
        PERMISSIONS_DENIED = 1,
        INVALID_DEEPLINK = 2,
        ROOT_DETECTED = 3
    }
}
