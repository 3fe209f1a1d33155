// Stand-in for the Android notification plug-in's manager: no device here, so notifications are kept
// in a list and logged instead of shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public static class NotificationManager
    {
        public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            var notification = new NotificationParams
            {
                Id = Scheduled.Count + 1,
                Delay = delay,
                Title = title,
                Message = message,
                Ticker = message,
                SmallIcon = smallIcon,
                SmallIconColor = smallIconColor
            };
            Scheduled.Add(notification);
            Debug.LogFormat("Notification in {0}: {1} - {2}", delay, title, message);
            return notification.Id;
        }

        public static void CancelAll()
        {
            Scheduled.Clear();
            Debug.Log("Notifications cancelled");
        }
    }
}
