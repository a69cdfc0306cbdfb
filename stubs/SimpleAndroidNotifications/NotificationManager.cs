// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications) (there is no Android notification tray here): notifications the game schedules are printed and kept until cancelled (a cancel prints how many it drops), none is ever shown, so none was ever tapped.
using System;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications.Data;
using Assets.SimpleAndroidNotifications.Enums;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    /// <summary>
    /// Notifications are only logged and listed here, while the plugin hands each one to Android to
    /// post after its delay. Because GetNotificationCallback always returns null, any code checking
    /// for a launch from a notification always takes its not-from-a-notification path.
    /// </summary>
    public static class NotificationManager
    {
        static readonly List<NotificationParams> scheduled = new List<NotificationParams>();

        public static void SendCustom(NotificationParams notificationParams)
        {
            scheduled.Add(notificationParams);
            Debug.Log("[NotificationManager] Scheduled '" + (notificationParams.Title ?? notificationParams.ChannelName) + "': " + notificationParams.Message + " in " + notificationParams.Delay.ToString(@"d\.hh\:mm\:ss"));
        }

        public static void CancelAll()
        {
            Debug.Log("[NotificationManager] Cancelled " + scheduled.Count + " scheduled");
            scheduled.Clear();
        }

        public static NotificationCallback GetNotificationCallback()
        {
            return null;
        }
    }
}

namespace Assets.SimpleAndroidNotifications.Data
{
    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public bool Sound;
        public bool Vibrate;
        public NotificationIcon SmallIcon;
        public Color SmallIconColor;
        public string LargeIcon;
        public string ChannelId;
        public string ChannelName;
    }

    public class NotificationCallback
    {
        public int Id;
    }
}

namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationIcon
    {
        Heart,
        Star
    }
}

namespace Assets.SimpleAndroidNotifications.Helpers
{
    public static class NotificationIdHandler
    {
        static int lastId;

        public static int GetNotificationId()
        {
            return ++lastId;
        }
    }
}
