namespace Cyriro.Mobile.Models.Authentication
{
    /// <summary>
    /// The view model reports Success and Failure; the login screen reads them as Proceed and
    /// TeamInvalidOrNotEnabled.
    /// </summary>
    public enum HandleTeamNameEntryResponse
    {
        Success = 0,
        Proceed = Success,
        Failure = 1,
        TeamInvalidOrNotEnabled = Failure,
        Cancelled = 2
    }
}
