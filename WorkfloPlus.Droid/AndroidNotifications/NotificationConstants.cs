/*
 * Holds the notification channel id shared by channel registration and notification posting.
 */
namespace WorkfloPlus.AndroidNotifications
{
    public class NotificationConstants
    {
        public const string ScheduleWorkChannelId = "schedulework_notifications";
    }
}
