// Stand-in for the Android local-notification plugin (LocalNotification). The device's notification
// service is not available: scheduled notifications are only kept in memory, keyed by id, until
// cancelled; nothing is ever shown.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public class Action
    {
    }

    public class Scheduled
    {
        public long delayMs;
        public string title;
        public string message;
    }

    public static readonly Dictionary<int, Scheduled> ScheduledNotifications = new Dictionary<int, Scheduled>();

    public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string soundName = null, string channel = "default", params Action[] actions)
    {
        ScheduledNotifications[id] = new Scheduled { delayMs = delayMs, title = title, message = message };
    }

    public static void CancelNotification(int id)
    {
        ScheduledNotifications.Remove(id);
    }

    public static void CancelNotification(int id, string tag)
    {
        ScheduledNotifications.Remove(id);
    }
}
