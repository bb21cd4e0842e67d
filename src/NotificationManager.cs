/*
 * Thin wrapper that forwards to the Android notifications plugin. The plugin class has the same
 * simple name, so it is called through its full namespace.
 */
using I2.Loc;
using System;
using UnityEngine;
using Assets.SimpleAndroidNotifications;
using Assets.SimpleAndroidNotifications.Enums;

public class NotificationManager : Singleton<NotificationManager> {

    protected NotificationManager() {
    }

    public static void CancelAll() {
        Assets.SimpleAndroidNotifications.NotificationManager.CancelAll();
    }

    public static void SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell, bool silent = false) {
        Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIcon(delay, title, message, smallIconColor, smallIcon, silent);
    }

}
