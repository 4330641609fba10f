// Stand-in for the local-notification queue component (ca.emeraldcitygames.localnotifications
// NotificationQueue). It keeps the queued notifications by id; when the app goes to the background it
// asks the game to build its reminders afresh (the callback given to Init). The device's notification
// service is not available, so nothing queued is ever shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ca.emeraldcitygames.localnotifications
{
    public class NotificationQueue : MonoBehaviour
    {
        public class QueuedNotificationEntry
        {
            public string title;
            public string text;
            public float delay;
            public int badgeNumber;
        }

        readonly Dictionary<string, QueuedNotificationEntry> m_Queue = new Dictionary<string, QueuedNotificationEntry>();
        Action m_PrepareNotifications;

        public void Init(Color color, bool showLogs, Action prepareNotifications)
        {
            m_PrepareNotifications = prepareNotifications;
        }

        public void QueueNotification(string id, string title, string text, float delay, int badgeNumber)
        {
            m_Queue[id] = new QueuedNotificationEntry { title = title, text = text, delay = delay, badgeNumber = badgeNumber };
        }

        public void DeQueueNotification(string id)
        {
            m_Queue.Remove(id);
        }

        public void CancelNotification(string id)
        {
            m_Queue.Remove(id);
        }

        public Dictionary<string, QueuedNotificationEntry> QueuedNotifications()
        {
            return m_Queue;
        }

        void OnApplicationPause(bool paused)
        {
            if (!paused) return;
            m_Queue.Clear();
            m_PrepareNotifications?.Invoke();
        }
    }
}
