using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the local notifications the game wants while it runs. When the app goes to the
/// background the owner's prep callback queues the current reminders and each is sent to the
/// device; when the app comes back, the sent ones are cancelled.
/// </summary>
public class NotificationQueue : MonoBehaviour
{
	public class QueuedNotificationEntry
	{
		public string header;
		public string text;
		public float delay;
		public int badgeNumber;
	}

	private readonly Dictionary<string, QueuedNotificationEntry> m_Queue = new Dictionary<string, QueuedNotificationEntry>();
	private readonly List<int> m_SentIDs = new List<int>();
	private Color m_Color = Color.white;
	private bool m_ShowLogs;
	private Action m_PrepNotifications;

	public void Init(Color color, bool showLogs, Action prepNotifications)
	{
		m_Color = color;
		m_ShowLogs = showLogs;
		m_PrepNotifications = prepNotifications;
	}

	// A negative delay means the notification was discarded for a higher-priority one.
	public void QueueNotification(string id, string header, string text, float delay, int badgeNumber)
	{
		if (delay < 0f)
		{
			return;
		}
		m_Queue[id] = new QueuedNotificationEntry { header = header, text = text, delay = delay, badgeNumber = badgeNumber };
		if (m_ShowLogs)
		{
			Debug.Log(Core.Str.Build("[NotificationQueue] queued ", id, " in ", delay.ToString(), "s"));
		}
	}

	public Dictionary<string, QueuedNotificationEntry> QueuedNotifications()
	{
		return m_Queue;
	}

	public void DeQueueNotification(string id)
	{
		m_Queue.Remove(id);
	}

	public void CancelNotification(string id)
	{
		m_Queue.Remove(id);
		int notificationID = id.GetHashCode();
		if (m_SentIDs.Remove(notificationID))
		{
			LocalNotification.CancelNotification(notificationID);
		}
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			SendAll();
		}
		else
		{
			CancelSent();
		}
	}

	private void SendAll()
	{
		m_Queue.Clear();
		if (m_PrepNotifications != null)
		{
			m_PrepNotifications();
		}
		foreach (KeyValuePair<string, QueuedNotificationEntry> entry in m_Queue)
		{
			int notificationID = entry.Key.GetHashCode();
			LocalNotification.SendNotification(notificationID, (long) (entry.Value.delay * 1000L), entry.Value.header, entry.Value.text, m_Color, false, true, true, string.Empty);
			m_SentIDs.Add(notificationID);
		}
	}

	private void CancelSent()
	{
		for (int i = 0; i < m_SentIDs.Count; ++i)
		{
			LocalNotification.CancelNotification(m_SentIDs[i]);
		}
		m_SentIDs.Clear();
	}
}
