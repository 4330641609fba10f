/*
 * Schedules and cancels local push notifications built from GSRichIOSNotification templates,
 * keeping per-notification state in PlayerPrefs under keys made of a prefix plus the template id.
 * ScheduleNotification looks up the template and skips it when a copy is already scheduled or
 * pending, unless told to cancel first. It then adds the template delay, applies the time
 * restrictions and hands off to the Android path, which sends through LocalNotification under the
 * id's hash code and records the fire time. The stored fire time serves as the "is scheduled"
 * test. A cancel made while nothing is scheduled sets a delayed-cancel flag, which the
 * post-schedule step checks. The iOS path instead sends through the server and stores the returned
 * message id and push time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class PushNotificationManager : Singleton<PushNotificationManager>
{
	private readonly static string NOTIFICATION_SCHEDULE_ID_PREFKEY_PREFIX = "NotificationScheduledID_";
	private readonly static string NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX = "NotificationScheduledTime_";
	private readonly static string NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX = "NotificationCancel_";
	/// <summary>
	/// DateTime subtraction ignores Kind, so subtracting this from a local time gives seconds since
	/// 1970 in local wall-clock terms.
	/// </summary>
	private readonly static DateTime SERVER_TIME_ZERO = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
	public static readonly string NOTIFICATION_RESTRICTION_MIN_PERIOD_PROPERTY = "minimum notification period";
	public static readonly string NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY = "notification restriction start hour";
	public static readonly string NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY = "notification restriction end hour";
	/// <summary>
	/// True means the notification is dropped by ScheduleNotification. That happens when the period
	/// is at or below the minimum-period property, or when the local hour of the fire time lies in
	/// [start hour, end hour). With start 1 and end 8, a fire time at 03:40 is dropped and one at
	/// 08:00 is kept. The out time is set before either test, so it is filled in either way.
	/// </summary>
	public static bool CheckNotificationTimeRestrictions(int periodSeconds, out DateTime scheduledDateTime)
	{
		scheduledDateTime = DateTime.Now.AddSeconds(periodSeconds);
		int minPeriod = GSProperties.ByIdAsInt(PushNotificationManager.NOTIFICATION_RESTRICTION_MIN_PERIOD_PROPERTY);
		if (periodSeconds <= minPeriod)
		{
			return true;
		}
		int hours = scheduledDateTime.TimeOfDay.Hours;
		int startHour = GSProperties.ByIdAsInt(PushNotificationManager.NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY);
		int endHour = GSProperties.ByIdAsInt(PushNotificationManager.NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY);
		return hours >= startHour && hours < endHour;
	}
	public static void DevNotificationTest(ref int periodSeconds)
	{
		// Replaces the period with the minimum period plus the original period integer-divided by
		// 1440; with minimum 60 and 86400 seconds this gives 60 + 60 = 120.
		periodSeconds = GSProperties.ByIdAsInt(PushNotificationManager.NOTIFICATION_RESTRICTION_MIN_PERIOD_PROPERTY) + periodSeconds / 60 / 24;
		DateTime d = DateTime.Now;
		d = d.AddSeconds(periodSeconds);
		Debug.Log("PushNotificationManager.DevNotificationTest: Test mode active, notification schedule time overriden to " + d.ToLongTimeString() + " on " + d.ToLongDateString() + ".");
	}

	/// <summary>
	/// Cancels each template flagged cancelOnLogin; for one that is not currently scheduled, this
	/// only sets its delayed-cancel flag.
	/// </summary>
	public void GameStarted()
	{
		foreach (GSRichIOSNotification notification in GSStaticData<GSRichIOSNotification>.data.Values)
		{
			if (notification.cancelOnLogin)
			{
				this.CancelNotification(notification.id);
			}
		}
	}

	/// <summary>
	/// Template ids sent to the server and not yet answered; ScheduleNotificationIOS adds them and
	/// its callback removes them.
	/// </summary>
	private HashSet<string> m_NotificationsPendingScheduling = new HashSet<string>();
	public void ScheduleNotification(RichIOSNotificationType notificationType, int periodSeconds, int notificationSubtypeIndex = 0)
	{
		this.ScheduleNotification(notificationType, periodSeconds, false, notificationSubtypeIndex);
	}
	public void ScheduleNotification(RichIOSNotificationType notificationType, bool cancelExisting, int notificationSubtypeIndex = 0)
	{
		// Uses a zero period, so the fire time comes only from the template's delaySeconds.
		this.ScheduleNotification(notificationType, 0, cancelExisting, notificationSubtypeIndex);
	}
	public void ScheduleNotification(RichIOSNotificationType notificationType, int periodSeconds, bool cancelExisting, int notificationSubtypeIndex)
	{
		GSRichIOSNotification gSRichIOSNotification = GSRichIOSNotification.ByTypeAndSubtypeIndex(notificationType, notificationSubtypeIndex);
		// An unknown type gives a null template and ends here, as does a template without
		// localized text.
		if (gSRichIOSNotification == null || Core.Str.IsEmpty(gSRichIOSNotification.localizedDisplayText))
		{
			return;
		}
		// With cancelExisting, any existing copy is cancelled and a new one sent. Otherwise, a
		// copy still scheduled or still awaiting the server blocks this call.
		if (cancelExisting)
		{
			this.CancelNotification(gSRichIOSNotification.id);
		}
		else if (this.IsNotificationScheduled(gSRichIOSNotification.id) || this.m_NotificationsPendingScheduling.Contains(gSRichIOSNotification.id))
		{
			Debug.Log("PushNotificationManager.ScheduleNotification: Will not schedule notification of type " + notificationType.ToString() + " with id " + gSRichIOSNotification.id + ". A notification with the same type is already scheduled.");
			return;
		}
		// The template delay is added before the restriction check; a 300 second period with a
		// 3600 second delay gives 3900.
		periodSeconds += gSRichIOSNotification.delaySeconds;
		DateTime dateTime;
		if (PushNotificationManager.CheckNotificationTimeRestrictions(periodSeconds, out dateTime))
		{
			return;
		}
		Debug.Log(string.Concat(new string[]
		{
			"PushNotificationManager.ScheduleNotification: Scheduling notification ",
			gSRichIOSNotification.id,
			" at ",
			dateTime.ToLongTimeString(),
			" on ",
			dateTime.ToLongDateString(),
			"."
		}));
        this.ScheduleNotifiationAndroid(notificationType, gSRichIOSNotification, periodSeconds);
	}
	public void CancelNotification(RichIOSNotificationType notificationType)
	{
		this.CancelNotification(notificationType.ToString());
	}
	/// <summary>
	/// Scheduled means the stored fire time is still ahead of the DB clock. The -1 default and the
	/// -1 written on cancel both read as not scheduled.
	/// </summary>
	private bool IsNotificationScheduled(string notificationTypeID)
	{
		int scheduledTime = PlayerPrefs.GetInt(PushNotificationManager.NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, -1);
		return scheduledTime > (int)DBTimeHelper.GetCurrentDBTimestamp();
	}
	private void ScheduleNotificationIOS(RichIOSNotificationType notificationType, GSRichIOSNotification staticNotification, int periodSeconds)
	{
		// Clears an old delayed-cancel flag, so the callback only acts on a cancel made after this
		// request.
		PlayerPrefs.SetInt(PushNotificationManager.NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + staticNotification.id, 0);
		this.m_NotificationsPendingScheduling.Add(staticNotification.id);
		ServerManager.Instance.SendMSG_scheduleRichIOSNotification(notificationType.ToString(), periodSeconds, staticNotification.localizedDisplayText, staticNotification.image, delegate(ServerObjects.ServerObj_Response response)
		{
			this.NotificationScheduledIOS(staticNotification.id, response);
		});
	}
    private void ScheduleNotifiationAndroid(RichIOSNotificationType notificationType, GSRichIOSNotification staticNotification, int periodSeconds)
    {
        // Clears any pending delayed cancel before sending the notification.
        PlayerPrefs.SetInt(PushNotificationManager.NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + staticNotification.id, 0);
        // The notification id is the hash of the template id, and CancelNotificationAndroid
        // recomputes the same hash to cancel it. The delay is passed in milliseconds.
        LocalNotification.SendNotification(staticNotification.id.GetHashCode(), periodSeconds * 1000L, I2.Loc.ScriptLocalization.TXT_UI_GameName_DarkMoon, staticNotification.localizedDisplayText,
            ColorConstants.androidNotificationColor, false, true, true, string.Empty);
        this.NotificationScheduledAndroid(staticNotification.id, periodSeconds);
    }
    /// <summary>
    /// Runs on the server reply. It clears the pending mark, cancels a copy whose fire time is
    /// still ahead, stores the new message id and push time, then acts on any cancel made while the
    /// request was in flight.
    /// </summary>
    private void NotificationScheduledIOS(string notificationTypeID, ServerObjects.ServerObj_Response responseObject)
	{
		this.m_NotificationsPendingScheduling.Remove(notificationTypeID);
		if (this.IsNotificationScheduled(notificationTypeID))
		{
			this.CancelNotification(notificationTypeID);
		}
		if (responseObject != null)
		{
			// pushTime is read as seconds since SERVER_TIME_ZERO.
			DateTime d = PushNotificationManager.SERVER_TIME_ZERO.AddSeconds(responseObject.pushTime);
			Debug.Log(string.Concat(new object[]
			{
				"PushNotificationManager.NotificationScheduled: Notification of type \"",
				notificationTypeID,
				"\" with id \"",
				responseObject.msgID,
				"\" scheduled at ",
				d.ToLongTimeString(),
				" on ",
				d.ToLongDateString(),
				"."
			}));
			PlayerPrefs.SetString(PushNotificationManager.NOTIFICATION_SCHEDULE_ID_PREFKEY_PREFIX + notificationTypeID, responseObject.msgID);
			PlayerPrefs.SetInt(PushNotificationManager.NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, (int)responseObject.pushTime);
		}
		// A cancel made while the request was pending set this flag, so the notification just
		// stored is cancelled now.
		if (PlayerPrefs.GetInt(PushNotificationManager.NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + notificationTypeID, 0) == 1)
		{
			this.CancelNotification(notificationTypeID);
		}
	}
    /// <summary>
    /// Runs right after sending. If a future fire time is still stored, CancelNotification runs for
    /// this id before the new time is written.
    /// </summary>
    private void NotificationScheduledAndroid(string notificationTypeID, int periodSeconds)
    {
        if (this.IsNotificationScheduled(notificationTypeID))
        {
            this.CancelNotification(notificationTypeID);
        }

        DateTime targetDateTime = DateTime.Now.AddSeconds(periodSeconds);
        Debug.Log(string.Concat(new object[]
            {
                "PushNotificationManager.NotificationScheduled: Notification of type \"",
                notificationTypeID,
                "\" with id \"",
                notificationTypeID.GetHashCode(),
                "\" scheduled at ",
                targetDateTime.ToLongTimeString(),
                " on ",
                targetDateTime.ToLongDateString(),
                "."
            }));
        // The fire time is stored as whole seconds since SERVER_TIME_ZERO, the form
        // IsNotificationScheduled compares with the DB timestamp.
        int targetTime = (int)targetDateTime.Subtract(SERVER_TIME_ZERO).TotalSeconds;
        PlayerPrefs.SetInt(PushNotificationManager.NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, targetTime);
        if (PlayerPrefs.GetInt(PushNotificationManager.NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + notificationTypeID, 0) == 1)
        {
            this.CancelNotification(notificationTypeID);
        }
    }
    /// <summary>
    /// When nothing is scheduled, the cancel is deferred by setting the delayed-cancel flag, which
    /// the post-schedule steps check. Otherwise it cancels through the Android path.
    /// </summary>
    private void CancelNotification(string notificationTypeID)
	{
		if (!this.IsNotificationScheduled(notificationTypeID))
		{
			PlayerPrefs.SetInt(PushNotificationManager.NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + notificationTypeID, 1);
			return;
		}
        this.CancelNotificationAndroid(notificationTypeID);
    }
    /// <summary>
    /// Cancels through the server with the stored message id, then resets the id and the fire time.
    /// With no stored id it does nothing.
    /// </summary>
    private void CancelNotificationIOS(string notificationTypeID)
	{
		string messageId = PlayerPrefs.GetString(PushNotificationManager.NOTIFICATION_SCHEDULE_ID_PREFKEY_PREFIX + notificationTypeID, Core.Str.EMPTY);
		if (Core.Str.IsEmpty(messageId))
		{
			return;
		}
		Debug.Log(string.Concat(new string[]
		{
			"PushNotificationManager.CancelNotification: Canceling notification ",
			notificationTypeID,
			" with id \"",
			messageId,
			"\"."
		}));
		ServerManager.Instance.SendMSG_cancelRichIOSNotification(messageId, null);
		PlayerPrefs.SetString(PushNotificationManager.NOTIFICATION_SCHEDULE_ID_PREFKEY_PREFIX + notificationTypeID, Core.Str.EMPTY);
		PlayerPrefs.SetInt(PushNotificationManager.NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, -1);
	}
    /// <summary>
    /// Rebuilds the hash id used when sending, cancels it locally and writes -1 so the id reads as
    /// unscheduled.
    /// </summary>
    private void CancelNotificationAndroid(string notificationTypeID)
    {
        int notificationHashID = notificationTypeID.GetHashCode();
        Debug.Log(string.Concat(new object[]
            {
                "PushNotificationManager.CancelNotification: Canceling notification ",
                notificationTypeID,
                " with id ",
                notificationHashID,
                "."
            }));
        LocalNotification.CancelNotification(notificationHashID);
        PlayerPrefs.SetInt(PushNotificationManager.NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, -1);
    }
}
