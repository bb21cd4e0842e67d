// Stands in for Simple Android Notifications (Assets.SimpleAndroidNotifications: NotificationManager, Enums.NotificationIcon): keeps the scheduled notifications, nothing is shown.
using System;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications.Enums;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationIcon
    {
        Bell,
        Clock,
        Dollar,
        Return
    }
}

namespace Assets.SimpleAndroidNotifications
{
    public class ScheduledNotification
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public Color SmallIconColor;
        public NotificationIcon SmallIcon;
        public bool Silent;
    }

    /// <summary>Scheduled holds what is pending: CancelAll and Simulation.Reset empty it.</summary>
    public static class NotificationManager
    {
        public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

        private static int lastId;

        static NotificationManager()
        {
            Simulation.WasReset += () => Scheduled.Clear();
        }

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell, bool silent = false)
        {
            lastId++;
            Scheduled.Add(new ScheduledNotification
            {
                Id = lastId,
                Delay = delay,
                Title = title,
                Message = message,
                SmallIconColor = smallIconColor,
                SmallIcon = smallIcon,
                Silent = silent
            });
            return lastId;
        }

        public static void CancelAll()
        {
            Scheduled.Clear();
        }
    }
}
