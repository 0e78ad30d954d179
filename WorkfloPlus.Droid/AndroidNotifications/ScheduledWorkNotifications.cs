/*
 * Posts a device notification whenever a ScheduledJobNotificationMessage arrives through the event
 * messenger. The constructor subscribes at once, but the handler reads the context, activity type
 * and icon that CreateNotificationChannel stores, so that method has to run before the first
 * message is published. On Android 8.0 and later it also registers the channel that each
 * notification is posted to.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Cyriro.Mobile.Application.Support.Messenger;
using WorkfloPlus.Core.MessageTypes;
using Xamarin.Essentials;
using AndroidX.Core.App;
using WorkfloPlus.Core.LocalizationStrings.Notifications;

namespace WorkfloPlus.AndroidNotifications
{
    public class ScheduledWorkNotifications : IScheduledWorkNotifications
    {
        /// <summary>
        /// Every notification is posted under this one id, so a newer notification replaces the one
        /// already shown instead of adding another.
        /// </summary>
        private const int NewJobsNotificationId = 1000;

        private Context _context;
        private Type _targetActivityType;
        private int _notificationIcon;
        private readonly IEventMessenger _eventMessenger;

        public ScheduledWorkNotifications(IEventMessenger eventMessenger)
        {
            _eventMessenger = eventMessenger;
            _eventMessenger.Subscribe<ScheduledJobNotificationMessage>(ShowNotification);
        }

        public void CreateNotificationChannel(Context context, Type activityType, int icon)
        {
            _context = context;
            _targetActivityType = activityType;
            _notificationIcon = icon;

            // The three fields are stored before this check so notifications still have their
            // context and icon on older versions, where NotificationCompat posts without a
            // channel.
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.O)
            {
                // notification channels were only introduced in API level 26 - Android 8.0
                return;
            }
            var channel = new NotificationChannel(NotificationConstants.ScheduleWorkChannelId,
                                                  NotificationStrings.ScheduledWorkChannelName,
                                                  NotificationImportance.Default)
            {
                Description = NotificationStrings.ScheduledWorkChannelDescription
            };

            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        void ShowNotification(ScheduledJobNotificationMessage message)
        {
            var text = string.Empty;
            // Tapping the notification opens the activity type stored by
            // CreateNotificationChannel.
            var intent = new Intent(_context, _targetActivityType);
            var pendingIntent = PendingIntent.GetActivity(_context, 0, intent, 0);

            // Only a count of exactly one names the job by its title; any other count, zero
            // included, shows the number instead, so 3 fills the multiple-job text with 3.
            if (message.NumberOfNewJobs == 1)
            {
                text = string.Format(NotificationStrings.SingleJobNotification, message.JobTitle);
            }
            else
            {
                text = string.Format(NotificationStrings.MultipleJobNotification, message.NumberOfNewJobs);
            }

            // Auto-cancel removes the notification once it is tapped, and SetNumber passes the job
            // count for launchers that show it as a badge.
            var builder = new NotificationCompat.Builder(_context, NotificationConstants.ScheduleWorkChannelId)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(NotificationStrings.NotificationTitle)
                .SetNumber(message.NumberOfNewJobs)
                .SetSmallIcon(_notificationIcon)
                .SetContentText(text);

            var notificationManager = NotificationManagerCompat.From(_context);
            notificationManager.Notify(NewJobsNotificationId, builder.Build());
        }
    }
}
