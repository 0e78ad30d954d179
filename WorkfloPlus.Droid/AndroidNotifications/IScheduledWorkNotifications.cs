using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace WorkfloPlus.AndroidNotifications
{
    /// <summary>
    /// Lets shared code set up scheduled-work notifications without knowing the platform details.
    /// </summary>
    public interface IScheduledWorkNotifications
    {
        /// <summary>
        /// Creating a channel for receiving notifications
        /// </summary>
        /// <param name="context">receiving notifications</param>
        /// <param name="activityType">activity passed to the pending intent in order to launch when the notification is tapped</param>
        /// <param name="icon">The resource ID for the icon</param>
        void CreateNotificationChannel(Context context, Type activityType, int icon);
    }
}
