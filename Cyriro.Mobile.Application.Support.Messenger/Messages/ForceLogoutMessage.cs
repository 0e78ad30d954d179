/*
 * Logout request carrying a free-text reason and a session-expired flag.
 */
namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public class ForceLogoutMessage
    {
        public string Reason { get; set; }

        public bool SessionExpired { get; set; }
    }
}
