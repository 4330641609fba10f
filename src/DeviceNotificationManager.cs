/*
 * Schedules and cancels device notifications for each notification id, keeping per-id state in
 * PlayerPrefs: the scheduled time, the server message id and a delayed-cancel flag. A request
 * passes from ScheduleNotification to TryToScheduleNotification. That looks up the static entry
 * and applies the minimum-period and quiet-hour rules, then the overlap check. Local notifications
 * that fail a check are retried at most twice with a corrected period. A request that passes is
 * sent through the Android local path, which then records the time. A higher-priority request can
 * push an overlapping local notification later. A cancel for an id with no future time sets the
 * delayed-cancel flag instead, and the recording steps check that flag after storing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using Str = Core.Str;
using Util = Core.Util;

/// <summary>
/// Managed application scheduled notifications.
/// </summary>
public class DeviceNotificationManager : Singleton<DeviceNotificationManager>
{
	/// <summary>
	/// These prefixes are joined with a notification id to build per-id keys. The ID key holds the
	/// server message id string, the Time key holds seconds since SERVER_TIME_ZERO (-1 when none),
	/// and the Cancel key holds a 0/1 delayed-cancel flag.
	/// </summary>
	private static readonly string NOTIFICATION_SCHEDULE_ID_PREFKEY_PREFIX = "NotificationScheduledID_";
	private static readonly string NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX = "NotificationScheduledTime_";
	private static readonly string NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX = "NotificationCancel_";
	/// <summary>
	/// Stored times are the seconds between a local DateTime and this value. Both DateTimes are
	/// local, so no time-zone conversion happens when subtracting.
	/// </summary>
	private static readonly DateTime SERVER_TIME_ZERO = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

	/// <summary>
	/// These are property ids read through GSProperties.ByIdAsInt, not the values themselves.
	/// </summary>
	public static readonly string NOTIFICATION_RESTRICTION_MIN_PERIOD_PROPERTY = "minimum notification period";
	public static readonly string NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY = "notification restriction start hour";
	public static readonly string NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY = "notification restriction end hour";
	public static readonly string NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY = "minimum time between notifications in seconds";

	/// <summary>
	/// These types skip CheckNotificationTimeRestrictions but still go through the overlap check.
	/// </summary>
	private static readonly HashSet<GSNotificationType> TIME_RESTRICTION_EXCEPTIONS = new HashSet<GSNotificationType>()
	{
		GSNotificationType.LeaveAppWithUnclaimedGoals,
		GSNotificationType.LeaveAppWithKeys
	};

	private bool permissionsReceived = false;
	/// <summary>
	/// Holds ids sent to the server that have no reply yet. A non-cancelling request for one of
	/// them is dropped until PushNotificationScheduledIOS removes it.
	/// </summary>
	private HashSet<string> m_NotificationsPendingScheduling = new HashSet<string>();
	private Dictionary<string, int> m_LocalNotificationsToReschedule = new Dictionary<string, int>();

	/// <summary>
	/// Checks various dev-set global permissions to see if we're allowed to make any notifications.
	/// </summary>
	/// <returns>
	/// True - We're not allowed to show any notifications right now.
	/// False - We're a-okay to push notifications  
	/// </returns>
	public static bool CheckNotificationTimeRestrictions(ref int periodSeconds, out DateTime scheduledDateTime)
	{
		// The method actually returns true when it had to change periodSeconds, and the caller
		// then retries with the new value; false means the period is acceptable as given.
		scheduledDateTime = DateTime.Now.AddSeconds(periodSeconds);
		int minimumPeriod = GSProperties.ByIdAsInt( NOTIFICATION_RESTRICTION_MIN_PERIOD_PROPERTY );
		// For example, a minimum of 600 and a request of 300 gives 601 and returns true. Quiet
		// hours are not checked in this pass; the caller's retry checks them.
		if (periodSeconds <= minimumPeriod)
		{
			periodSeconds = minimumPeriod + 1;
			return true;
		}

		int scheduledHour = scheduledDateTime.TimeOfDay.Hours;
		int startHour = GSProperties.ByIdAsInt(NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY);
		int endHour = GSProperties.ByIdAsInt(NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY);
		// The restricted window wraps past midnight when the start hour is greater than the end
		// hour. With start 22, end 8 and a scheduled hour of 3, Mod(5, 24) adds 5 hours, so the
		// time lands in hour 8 with its minutes kept.
		if (scheduledHour >= startHour || scheduledHour < endHour)
		{
			scheduledDateTime = DateTime.Now.AddSeconds(periodSeconds).AddHours(Util.Mod(endHour - scheduledHour, 24));
			// The offset is the added hours in seconds, less any time that passed between the two
			// DateTime.Now calls, truncated to int. In the example, periodSeconds grows by about
			// 18000.
			TimeSpan offset = scheduledDateTime - DateTime.Now.AddSeconds(periodSeconds);
			periodSeconds += (int)offset.TotalSeconds;
			return true;
		}

		return false;
	}

	public static void DevNotificationTest(ref int periodSeconds)
	{
		periodSeconds = GSProperties.ByIdAsInt(NOTIFICATION_RESTRICTION_MIN_PERIOD_PROPERTY) + periodSeconds / 60 / 24;
		DateTime scheduledDateTime = DateTime.Now;
		scheduledDateTime = scheduledDateTime.AddSeconds(periodSeconds);
	}

	/// <summary>
	/// Schedules a notification to appear after the given period.
	/// If the app is closed, the notification will appear on the home screen and in the notifications tray.
	/// </summary>
	/// <param name="notificationType">The notification "slot" to use. Only one notification of this type can be shown at any time.</param>
	/// <param name="periodSeconds">How long until the notification will appear.</param>
	public static void ScheduleNotification(GSNotificationType notificationType, int periodSeconds, bool cancelExisting, int notificationSubtypeIndex, int rescheduleAttempts = 0)
	{
		// Without a live instance, the request is silently dropped.
		if (Singleton<DeviceNotificationManager>.Instance == null)
		{
			return;
		}
		Singleton<DeviceNotificationManager>.Instance.TryToScheduleNotification(notificationType, periodSeconds, cancelExisting, notificationSubtypeIndex, rescheduleAttempts);
	}

	public static void ScheduleNotificationDontOverrideOldOnes(GSNotificationType notificationType, int periodSeconds, int notificationSubtypeIndex = 0)
	{
		// Passing false for cancelExisting means an id that is already scheduled, or waiting on
		// the server, keeps its existing notification.
		DeviceNotificationManager.ScheduleNotification(notificationType, periodSeconds, false, notificationSubtypeIndex, 0);
	}

	public void TryToScheduleNotification(GSNotificationType notificationType, int periodSeconds, bool cancelExisting, int notificationSubtypeIndex, int rescheduleAttempts)
	{
		GSNotifications staticNotification = GSNotifications.ByTypeAndSubtypeIndex(notificationType, notificationSubtypeIndex);
		// An id with no static entry, or with empty display text, is never scheduled.
		if (staticNotification == null || Str.IsEmpty(staticNotification.localizedDisplayText))
		{
			return;
		}
		if (cancelExisting)
		{
			// CancelNotification on an id with nothing scheduled only sets the delayed-cancel
			// flag. The Android path clears that flag before sending.
			CancelNotification(staticNotification.id);
		}
		else
		{
			if (IsNotificationScheduled(staticNotification.id) || m_NotificationsPendingScheduling.Contains(staticNotification.id))
			{
				return;
			}
		}

		int delay = staticNotification.delaySeconds;
		// Retries already carry the delay, so it is added only on the first attempt.
		if (rescheduleAttempts == 0)
		{
			periodSeconds += delay;
		}

		DateTime scheduledDateTime;
		// A Local notification whose period was corrected is re-entered with that period, up to
		// two retries, so the corrected time is checked again. Push notifications, and anything
		// past the retry limit, are dropped.
		if (!TIME_RESTRICTION_EXCEPTIONS.Contains(notificationType) && DeviceNotificationManager.CheckNotificationTimeRestrictions(ref periodSeconds, out scheduledDateTime))
		{
			if (staticNotification.format == NotificationFormat.Local && rescheduleAttempts < 2)
			{
				ScheduleNotification(notificationType, periodSeconds, cancelExisting, notificationSubtypeIndex, rescheduleAttempts + 1);
			}

			return;
		}
		int minimumTimeBetweenNotifications = GSProperties.ByIdAsInt(NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY);
		// On overlap, a Local notification is retried one full minimum gap later. For example,
		// with a gap of 3600, a request at 7200 is retried at 10800.
		if (WillNotificationsOverlap(notificationType, periodSeconds , notificationSubtypeIndex, minimumTimeBetweenNotifications))
		{
			if (staticNotification.format == NotificationFormat.Local && rescheduleAttempts < 2)
			{
				ScheduleNotification(notificationType, periodSeconds + minimumTimeBetweenNotifications, cancelExisting, notificationSubtypeIndex, rescheduleAttempts + 1);
			}

			return;
		}


		// Both formats currently go through the Android local path.
		if (staticNotification.format == NotificationFormat.Push)
		{
			ScheduleLocalNotificationAndroid(notificationType, staticNotification, periodSeconds);
		}
		else if (staticNotification.format == NotificationFormat.Local)
		{
			ScheduleLocalNotificationAndroid(notificationType, staticNotification, periodSeconds);
		}
	}

	public bool WillNotificationsOverlap(GSNotificationType notificationType, int periodSeconds, int notificationSubtypeIndex, int minimumPeriod)
	{
		// Reading the schedule also resets expired entries to -1 in PlayerPrefs.
		Dictionary<string, int> scheduledNotifications = AllScheduledNotifications();
		DateTime scheduledTime = DateTime.Now.AddSeconds(periodSeconds);
		int scheduledSecondsSinceEpoch = (int)(scheduledTime.Subtract(SERVER_TIME_ZERO)).TotalSeconds; // Scheduled time as seconds since 1970.
		GSNotifications staticNotification = GSNotifications.ByTypeAndSubtypeIndex(notificationType, notificationSubtypeIndex);

		if (scheduledNotifications != null && staticNotification != null)
		{
			foreach (KeyValuePair<string, int> notification in scheduledNotifications)
			{
				// Integer division halves the gap on each side, and both bounds are strict. For
				// example, a gap of 3600 conflicts only with existing times less than 1800 seconds
				// away.
				if (scheduledSecondsSinceEpoch > notification.Value - minimumPeriod / 2 && scheduledSecondsSinceEpoch < notification.Value + minimumPeriod / 2) // Within minimum period ahead or behind an existing notification
				{
					// Check if this is a higher priority notification than the existing.
					GSNotifications existingNotification = GSStaticData<GSNotifications>.ByID(notification.Key);
					if (existingNotification != null)
					{
						// An equal priority also counts as an overlap, so the new request loses.
						if (staticNotification.priority <= existingNotification.priority)
						{
							return true;
						}
						else
						{
							if (existingNotification.format == NotificationFormat.Local)
							{
								// Higher priority so we can cancel the existing notification and reschedule it after our new one.
								CancelNotification(existingNotification.id);
								// The displaced notification moves to a full gap after the new
								// one, outside the window. The recursion then re-reads PlayerPrefs
								// to check the remaining entries.
								ScheduleLocalNotificationAndroid(GSNotifications.GetTypeByString(existingNotification.type), existingNotification, periodSeconds + minimumPeriod);

								return WillNotificationsOverlap(notificationType, periodSeconds, notificationSubtypeIndex, minimumPeriod); // Try again
							}
							else
							{
								// A push notification already scheduled can't be moved here, so
								// the new request yields to it.
								return true;
							}
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Removes a scheduled notification, if it exists.
	/// </summary>
	/// <param name="notificationType">The notification user-type. If a given notification type wasn't found, this method does nothing.</param>
	public void CancelNotification(GSNotificationType notificationType)
	{
		CancelNotification(notificationType.ToString());
	}

	/// <summary>
	/// Checks if a notification of the given type is scheduled for a time that has not yet passed.
	/// </summary>
	/// <returns><c>true</c>, if notification of specified type is scheduled, <c>false</c> otherwise.</returns>
	/// <param name="notificationTypeID">Type of notification.</param>
	public static bool IsNotificationScheduled(string notificationTypeID)
	{
		// The default of -1 means an id that was never stored, or was cleared, reports false.
		int notificationTime = PlayerPrefs.GetInt(NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, -1);
		return notificationTime > DBTimeHelper.ConvertToTimestamp(DateTime.Now);
	}

	public Dictionary<string, int> AllScheduledNotifications()
	{
		Dictionary<string, int> scheduledNotifications = new Dictionary<string, int>();
		if (GSStaticData<GSNotifications>.data != null)
		{
			foreach (GSNotifications notification in GSStaticData<GSNotifications>.data.Values)
			{
				int notificationTime = PlayerPrefs.GetInt(NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notification.id, -1);
				if (notificationTime > DBTimeHelper.ConvertToTimestamp(DateTime.Now))
				{
					scheduledNotifications.Add(notification.id, notificationTime);
				}
				else
				{
					PlayerPrefs.SetInt(NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notification.id, -1);
				}
			}
		}
		return scheduledNotifications;
	}

	private void SchedulePushNotificationIOS(GSNotificationType notificationType, GSNotifications staticNotification, int periodSeconds)
	{
		PlayerPrefs.SetInt(NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + staticNotification.id, 0);   // You'd think it be a good idea to cancel any existing notification before scheduling a new one, but we have to write it anyway to reset this parameter. You can also cancel any server scheduled notification while one is in the pipeline, which this call is not; hence the need for this.
		// Marks the id as waiting on the server until the callback runs.
		m_NotificationsPendingScheduling.Add(staticNotification.id);

		// The stored id, time and delayed-cancel handling happen only when the server replies, in
		// PushNotificationScheduledIOS.
		ServerManager.Instance.SendMSG_scheduleRichIOSNotification(notificationType.ToString(), periodSeconds, staticNotification.localizedDisplayText, staticNotification.image, (ServerObjects.ServerObj_Response obj) =>
		{
			PushNotificationScheduledIOS(staticNotification.id, obj);
		});
	}

	private void ScheduleLocalNotificationIOS(GSNotificationType notificationType, GSNotifications staticNotification, int periodSeconds)
	{
		PlayerPrefs.SetInt(NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + staticNotification.id, 0);
		if (!permissionsReceived)
		{
			return;
		}
		int badges = 0;
		switch (GSNotifications.GetTypeByString(staticNotification.type))
		{
			case GSNotificationType.LeaveAppWithKeys:
				{
					badges = BlitzHelper.currentUser.GetItemCategoryCount(ItemCategory.Towels);
				}
				break;
			default:
				{
					badges = staticNotification.badges;
				}
				break;
		}
		LocalNotificationScheduled(staticNotification.id, periodSeconds);
	}

	private void ScheduleLocalNotificationAndroid(GSNotificationType notificationType, GSNotifications staticNotification, int periodSeconds)
	{
		// The && binds tighter than the ||, so sending is blocked when the per-SDK block flag is
		// set and the SDK level is 26 or above, or when the block-all flag is set.
		if (GSProperties.ByIdAsInt("block android 8 notifications") > 0 && GameUtil.GetAndroidSDKLevel() >= 26 || GSProperties.ByIdAsInt("block all android notifications") > 0)
		{
			return;
		}

		// Clearing the flag before sending stops a cancel flag left by an earlier
		// CancelNotification on an unscheduled id from cancelling this new notification in
		// LocalNotificationScheduled.
		PlayerPrefs.SetInt(NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + staticNotification.id, 0);
		// The device id is the string hash of the notification id, matching
		// CancelLocalNotification. The delay is converted to milliseconds as a long, so large
		// periods do not overflow int.
		LocalNotification.SendNotification(staticNotification.id.GetHashCode(), periodSeconds * 1000L, staticNotification.localizedHeaderText, staticNotification.localizedDisplayText, ColorConstants.androidNotificationColor, false, true, true, string.Empty, null, "Dark Moon", new LocalNotification.Action[0]);
		LocalNotificationScheduled(staticNotification.id, periodSeconds);
	}

	private void PushNotificationScheduledIOS(string notificationTypeID, ServerObjects.ServerObj_Response responseObject)
	{
		// Removing the id first lets later non-cancelling requests for it through even when the
		// response is null.
		m_NotificationsPendingScheduling.Remove(notificationTypeID);

		if (IsNotificationScheduled(notificationTypeID))
		{
			CancelNotification(notificationTypeID);
		}
		if (responseObject != null)
		{
			// The server's pushTime is seconds from SERVER_TIME_ZERO, the same scale as the stored
			// Time key.
			DateTime scheduledDateTime = SERVER_TIME_ZERO.AddSeconds(responseObject.pushTime);
			Debug.Log(
				Str.Build(
					"PushNotificationManager.NotificationScheduled: Notification of type \"",
					notificationTypeID,
					"\" with id \"",
					responseObject.msgID,
					"\" scheduled at ",
					scheduledDateTime.ToLongTimeString(),
					" on ",
					scheduledDateTime.ToLongDateString(),
					"."
				)
			);
			PlayerPrefs.SetString(NOTIFICATION_SCHEDULE_ID_PREFKEY_PREFIX + notificationTypeID, responseObject.msgID);
			PlayerPrefs.SetInt(NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, (int)responseObject.pushTime);
		}

		// A cancel that arrived while the request was in flight only set this flag, so it is
		// carried out now that an id and time exist.
		if (PlayerPrefs.GetInt(NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + notificationTypeID, 0) == 1)
		{
			CancelNotification(notificationTypeID);
		}
	}

	private void LocalNotificationScheduled(string notificationTypeID, int periodSeconds)
	{
		// If a future time is still stored for this id, CancelNotification runs before the new
		// time is written.
		if (IsNotificationScheduled(notificationTypeID))
		{
			CancelNotification(notificationTypeID);
		}
		DateTime scheduledDateTime = DateTime.Now.AddSeconds(periodSeconds);
		Debug.Log(
			Str.Build(
				"PushNotificationManager.NotificationScheduled: Notification of type \"",
				notificationTypeID,
				"\" with id \"",
				notificationTypeID.GetHashCode().ToString(),
				"\" scheduled at ",
				scheduledDateTime.ToLongTimeString(),
				" on ",
				scheduledDateTime.ToLongDateString(),
				"."
				)
			);
		// This stores the same seconds-since-1970 scale that AllScheduledNotifications compares
		// against.
		int scheduledSecondsSinceEpoch = (int)(scheduledDateTime.Subtract(SERVER_TIME_ZERO)).TotalSeconds; // Scheduled time as seconds since 1970.
		PlayerPrefs.SetInt(NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, scheduledSecondsSinceEpoch);

		// This honours a cancel that set the flag after the reset in the scheduling path.
		if (PlayerPrefs.GetInt(NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + notificationTypeID, 0) == 1)
		{
			CancelNotification(notificationTypeID);
		}
	}

	public void CancelNotification(string notificationTypeID)
	{
		// An id with no future stored time is treated as possibly in flight, so only the flag is
		// set.
		if (!IsNotificationScheduled(notificationTypeID))
		{
			PlayerPrefs.SetInt(NOTIFICATION_DELAYED_CANCEL_PREFKEY_PREFIX + notificationTypeID, 1);                                        // Sometimes we'll make the call to cancel a notification while a request (schedule or cancel) is in the pipeline. Setting this flag alerts the callback for the delayed response to run the cancel command again when it is done.
			return;
		}                              
		GSNotifications staticNotification = GSStaticData<GSNotifications>.ByID(notificationTypeID);
		if (staticNotification != null)
		{
			// Either format is cancelled through CancelLocalNotification.
			if (staticNotification.format == NotificationFormat.Local)
			{
				CancelLocalNotification(staticNotification.id);
			}
			else
			{
				CancelLocalNotification(staticNotification.id);
			}
		}
	}

	private void CancelPushNotificationIOS(string notificationTypeID)
	{
		string notificationID = PlayerPrefs.GetString(NOTIFICATION_SCHEDULE_ID_PREFKEY_PREFIX + notificationTypeID, Str.EMPTY);
		// With no stored server message id, there is nothing to cancel on the server.
		if (Str.IsEmpty(notificationID))
		{
			return;
		}
		Debug.Log("PushNotificationManager.CancelNotification: Canceling notification " + notificationTypeID + " with id \"" + notificationID + "\".");

		ServerManager.Instance.SendMSG_cancelRichIOSNotification(notificationID, null);
		PlayerPrefs.SetString(NOTIFICATION_SCHEDULE_ID_PREFKEY_PREFIX + notificationTypeID, Str.EMPTY);
		PlayerPrefs.SetInt(NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, -1);
	}

	private void CancelLocalNotification(string notificationTypeID)
	{
		// This hash must match the one used in ScheduleLocalNotificationAndroid so that the device
		// cancels the same notification.
		int idHashCode = notificationTypeID.GetHashCode();
		Debug.Log("PushNotificationManager.CancelNotification: Canceling notification " + notificationTypeID + " with id " + idHashCode.ToString() + ".");
		LocalNotification.CancelNotification(idHashCode, notificationTypeID);
		PlayerPrefs.SetInt(NOTIFICATION_SCHEDULE_TIME_PREFKEY_PREFIX + notificationTypeID, -1);
		PlayerPrefs.SetString(NOTIFICATION_SCHEDULE_ID_PREFKEY_PREFIX + notificationTypeID, Str.EMPTY);
	}

	public void RequestPermission(Action<bool> onComplete = null)
	{
		// The callback is invoked at once with true, and no permission prompt is shown here.
		if (onComplete != null)
		{
			onComplete(true);
		}
	}
}
