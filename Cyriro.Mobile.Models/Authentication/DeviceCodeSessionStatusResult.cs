namespace Cyriro.Mobile.Models.Authentication
{
    /// <summary>
    /// Ready (code entered on the server) is what the headset waits for as VerifiedCompleted.
    /// </summary>
    public enum DeviceCodeSessionStatusResult
    {
        Pending = 0,
        Ready = 1,
        VerifiedCompleted = Ready,
        Authorized = Ready,
        Expired = 2,
        Failed = 3,
        NetworkFailed = 4,
        Timeout = 5,
        Cancelled = 6
    }
}
