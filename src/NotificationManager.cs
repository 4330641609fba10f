/*
 * Schedules local notifications from static notification definitions, adjusting each delay so
 * notifications stay a configured gap apart and move out of a nightly quiet period. Init loads the
 * timing properties, adds the queue and push components to the same object once, and hands
 * PrepNotifications to the queue as its callback. PrepNotifications runs a fixed series of
 * builders. Each builder reads player state and a stored cooldown before calling QueueNotification
 * with a delay in seconds. QueueNotification runs the gap check, which may discard the new entry
 * or push queued ones later, then the quiet-hour shift, and then queues the entry with a badge
 * count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ca.emeraldcitygames.localnotifications;
using System.Linq;
using Core;

public partial class NotificationManager : Singleton<NotificationManager> {

	/// <summary>
	/// Keys are battle ids. The first listed battle the player has not won selects the matching
	/// inactive notification type, and key 0 is the fallback when none qualifies.
	/// </summary>
	static Dictionary<int, NotificationType> INACTIVE_NOTIFICATIONS = new Dictionary<int, NotificationType>() {
		{ 0, NotificationType.Inactive01 },
		{ 107, NotificationType.Inactive02 },
		{ 207, NotificationType.Inactive03 }
	};

	/// <summary>
	/// Quiet-period hours and the gap in seconds; all are -1 until GetProperties loads them.
	/// </summary>
	int m_RestrictionStart, m_RestrictionEnd, m_NotificationGap = -1;

	NotificationQueue m_NotificationQueue;
	PushNotifications m_PushNotification;

	/// <summary>
	/// Guards that make components get added and properties get read only once, even if Init or
	/// QueueNotification runs repeatedly.
	/// </summary>
	bool m_IsInited = false;
	bool m_GotProperties = false;


	public static string NOTIFICATION_RESTRICTION_MIN_PERIOD_PROPERTY = "minimum notification period";
	public static string NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY = "notification restriction start hour";
	public static string NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY = "notification restriction end hour";
	public static string NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY = "minimum time between notifications in seconds";

	public NotificationManager() {
		m_RestrictionStart = -1;
		m_RestrictionEnd = -1;
		m_NotificationGap = -1;
	}

	/// <summary>
	/// Loads properties if needed, then adds the queue and push components only on the first call,
	/// so repeat calls never add duplicates; the queue is given PrepNotifications to call back.
	/// </summary>
	public void Init() {
		if (!m_GotProperties) {
			GetProperties();
		}

		if (!m_IsInited) {
			m_IsInited = true;
		
			m_NotificationQueue = gameObject.AddComponent<NotificationQueue>();
			m_PushNotification = gameObject.AddComponent<PushNotifications>();

			if (m_NotificationQueue != null) {
				m_NotificationQueue.Init(ColorConstants.FromHex(NOTIFICATION_COLOR), m_ShowLogs, PrepNotifications);
			} 

			if (m_PushNotification != null) {
				m_PushNotification.Init(m_ShowLogs);
			}
		}
	}

	/// <summary>
	/// Reads the quiet-period end and start hours, which are compared with DateTime.Hour (0 to 23),
	/// and the minimum gap in seconds, then marks them loaded.
	/// </summary>
	void GetProperties() {
		m_ShowLogs = DebugLogSettings.ChatLogs;
		m_RestrictionEnd = GSProperties.ByIdAsInt(NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY);
		m_RestrictionStart = GSProperties.ByIdAsInt(NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY);
		m_NotificationGap = GSProperties.ByIdAsInt(NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY);
		m_GotProperties = true;
	}

	//point where we can filter if the spaceing is too close to other notificatoins and restriction time's away from real push notifications can occur
	public void QueueNotification(string id, float delay) {
		if (!m_GotProperties) {
			GetProperties();
		}

		bool isLocal = true;
		// An unknown id gives null data, and then nothing is queued.
		GSNotifications notificationData = GSStaticData<GSNotifications>.ByID(id);

		if (m_NotificationQueue) {
			if (isLocal) {

				if (notificationData != null) {
					// The gap check runs first. A negative result means discard; in that case the
					// quiet-hour shift is skipped and the negative delay is passed on to the queue
					// unchanged.
					delay = CheckNotificationGap(id, delay);
					if (delay > 0) {
						delay = CheckRestrictedTime(delay);
					}

					int badgeNumber = 0;

					switch (notificationData.notificationType) {		//Check if NotificationData overrides badge number
						// For the leave-with-keys notification, the badge shows the player's
						// current basic quest key count instead of the configured badge number.
						case NotificationType.LeaveAppWithKeys:
							badgeNumber = BlitzHelper.currentUser.GetItemCategoryCount(ItemCategory.QUEST_KEY_BASIC);
							break;
						default:
							badgeNumber = notificationData.badges;
							break;
					}
					m_NotificationQueue.QueueNotification(id, notificationData.localizedHeaderText, notificationData.localizedDisplayText, delay, badgeNumber);	
				}
				return;
			}
		}

		if (m_PushNotification != null && !isLocal) {
			m_PushNotification.ScheduleNotification(notificationData.notificationType.Value, notificationData.localizedDisplayText, notificationData.image,  (int)delay);	
		}

	}

	/// <summary>
	/// A queued entry conflicts when the new delay falls strictly after it and less than
	/// m_NotificationGap seconds later; equal delays do not conflict. With a gap of 3600, a queued
	/// entry at 1000 and a new delay of 2000, the entry conflicts.
	/// </summary>
	float CheckNotificationGap(string id, float delay, bool reschedule = false) {
		List<KeyValuePair<string, float>> rescheduleNotifications = new List<KeyValuePair<string, float>>();

		foreach (KeyValuePair<string, NotificationQueue.QueuedNotificationEntry> entry in m_NotificationQueue.QueuedNotifications()) {
			if (delay > entry.Value.delay && delay < entry.Value.delay + m_NotificationGap) {
				GSNotifications otherData = GSStaticData<GSNotifications>.ByID(entry.Key);
				GSNotifications newData = GSStaticData<GSNotifications>.ByID(id);

				// If the queued entry has higher priority, the first pass recurses with reschedule
				// set. That pass meets the same entry and returns -1, so the new notification is
				// discarded.
				if (otherData.priority > newData.priority) {
					if (reschedule) {
						return -1;		//discard notification
					} else {
						return CheckNotificationGap(id, delay, true);
					}
				}
				// Otherwise the queued entry is set to move, based on the new notification's delay
				// rather than its own; the gap is added when it is requeued.
				rescheduleNotifications.Add(new KeyValuePair<string, float>(entry.Key, delay));
			}
		}

		// Requeuing happens only after the scan is done. Each moved entry goes back through
		// QueueNotification, so its gap and quiet-hour checks run again and can move further
		// entries. In the example above, the entry at 1000 is requeued at 5600.
		for (int i = 0; i < rescheduleNotifications.Count; i++) {
			m_NotificationQueue.DeQueueNotification(rescheduleNotifications[i].Key);
			QueueNotification(rescheduleNotifications[i].Key, rescheduleNotifications[i].Value + m_NotificationGap);
		}
		return delay;

	}

	/// <summary>
	/// Treats the quiet period as running from m_RestrictionStart through midnight to
	/// m_RestrictionEnd, and moves a time inside it to the end hour while keeping the minutes. With
	/// start 22 and end 9, 07:40 gains 2 hours and becomes 09:40, and 23:15 gains 24 - 23 + 9 = 10
	/// hours and becomes 09:15 the next day. Hours are read in local time.
	/// </summary>
	float CheckRestrictedTime(float delay) {
		float newDelay = delay;
		DateTime notificationTime = DateTime.Now.AddSeconds(delay);

		if (notificationTime.Hour < m_RestrictionEnd) {
			newDelay += (m_RestrictionEnd - notificationTime.Hour) * 3600;
		} else if (notificationTime.Hour >= m_RestrictionStart) {
			newDelay += (24 - notificationTime.Hour + m_RestrictionEnd) * 3600;
		}
		return newDelay;
	}

	public void CancelNotification(string id) {
		if (m_NotificationQueue) {
			m_NotificationQueue.CancelNotification(id);
		}
	}

	public Dictionary<string, NotificationQueue.QueuedNotificationEntry> QueuedNotifications() {
		if (m_NotificationQueue) {
			return m_NotificationQueue.QueuedNotifications();
		}
		// Without a queue an empty dictionary is returned, so callers can iterate without a null
		// check.
		return new Dictionary<string, NotificationQueue.QueuedNotificationEntry>();
	}

	//=============set up notifications=============

	public void SetupDailyRewardNotification(float endTimeStammp) {
		// Queues the first DailyRewardReady definition whose index equals the number of days
		// claimed; endTimeStammp is passed as the delay in seconds.
		List<string> dailyRewardSize = GSNotifications.GetAllOfType(NotificationType.DailyRewardReady);
		int dayOfsWeek = ResetTimerManager.DaysClaimed();
		for (int i = 0; i < dailyRewardSize.Count; i++) {
			GSNotifications gsn = GSStaticData<GSNotifications>.ByID(dailyRewardSize[i]);
			if (gsn == null) { continue; }
			if (gsn.index == dayOfsWeek) {
				QueueNotification(gsn.id, endTimeStammp);
				break;
			}
		}
	}

	public void SetupBrawlOver() {
		// Queues the BrawlOver definition that matches the cached brawl tier, delayed until the
		// brawl ends, with the seconds truncated to a whole number.
		List<string> brawlOverTiers = GSNotifications.GetAllOfType(NotificationType.BrawlOver);
		for (int i = 0; i < brawlOverTiers.Count; i++) {
			GSNotifications gsn = GSStaticData<GSNotifications>.ByID(brawlOverTiers[i]);
			if (gsn == null) { continue; }
			if (BrawlManager.Instance.GetBrawlCache().tier == gsn.index) {
				QueueNotification(gsn.id, (int)BrawlManager.Instance.GetBrawlCache().secondsUntilEnd);
				break;
			}
		}
	}


	/// <summary>
	/// The order matters because each builder's gap check compares against what earlier builders
	/// queued. On a conflict, a later notification is either discarded or pushes an earlier one
	/// back, depending on priority.
	/// </summary>
	public void PrepNotifications() {

		LootTokenNotification();
		DaysInactiveNotifications();
		LeaveAppWithSummonKeys();
		LeaveAppWithUnclaimedGoals();
		DailyGoalExpireWarning();
		MysteryLetter();
		QuestComplete();
		BrawlEnding();

	}

	/// <summary>
	/// Queues only while stamina is not yet full; a zero or negative wait means there is nothing to
	/// announce.
	/// </summary>
	void LootTokenNotification() {
		float seconds = QuickLootStaminaManager.Instance.GetSecondsUntilFullQuickLootStam();
		GSNotifications staminaFullNotification = GSStaticData<GSNotifications>.ByID("StaminaFullGeneric");
		if (staminaFullNotification == null) { return; }
		if (QuickLootStaminaManager.Instance != null && QuickLootStaminaManager.Instance.GetSecondsUntilFullQuickLootStam() > 0) {	//wait out the negatives
			QueueNotification(staminaFullNotification.id, seconds);
		} 
	}

	void DaysInactiveNotifications() {
		if (BlitzHelper.currentUser != null) {
			int inactive = 0;
			// Skips the fallback key 0 and takes the first battle that exists in BattleDB whose
			// win key the player lacks. If 107 is won and 207 exists and is unwon, Inactive03 is
			// chosen.
			foreach (int i in INACTIVE_NOTIFICATIONS.Keys) {
				if (i == 0) { continue; }
				if (DB.BattleDB.s_Battles.ContainsKey(i) && !BlitzHelper.currentUser.keys.ContainsKey(DB.BattleDB.s_Battles[i].winKey)) {
					inactive = i;
					break;
				}
			}
			// Every definition of the chosen type is queued with its own delay, so one type can
			// schedule several reminders.
			List<string> notificationID = GSNotifications.GetAllOfType(INACTIVE_NOTIFICATIONS[inactive]);
			if (notificationID != null) {
				for (int i = 0; i < notificationID.Count; i++) {
					GSNotifications gsn = GSStaticData<GSNotifications>.ByID(notificationID[i]);
					if (gsn == null) { continue; }
					QueueNotification(gsn.id, gsn.delaySeconds);
				}
			}
		}
	}

	void LeaveAppWithSummonKeys() {
		GSNotifications gsn = GSStaticData<GSNotifications>.ByID("LeftAppWithKeys");
		if (gsn == null) { return; }

		// The stored cooldown is read as DateTime ticks. A missing value gives tick 0, which is
		// always in the past, and Convert.ToInt64 throws on a string that is not a whole number.
		DateTime cooldownEnd = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));	//cooldown end time

		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetItemCategoryCount(ItemCategory.QUEST_KEY_BASIC) > 0) {
			// Passes when the stored time is more than gsn.cooldown seconds ago, or when the
			// cooldown is negative, which turns the cooldown off. With a cooldown of 3600, a
			// stored time of 10:00 and now 11:30, 10:00 is before 10:30, so it passes.
			if (cooldownEnd < DateTime.Now.AddSeconds(gsn.cooldown * -1) || gsn.cooldown < 0) {

				QueueNotification(gsn.id, gsn.delaySeconds);
				PlayerPrefs.SetString("LeftAppWithKeys", DateTime.Now.AddSeconds(gsn.cooldown).ToString());
			} 
		}
	}

	void LeaveAppWithUnclaimedGoals() {
		GSNotifications gsn = GSStaticData<GSNotifications>.ByID("LeftAppWithUnclaimedGoals");
		if (gsn == null) { return; }

		DateTime cooldownEnd = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));	//cooldown end time
		if (BlitzHelper.currentUser != null) {
			if (cooldownEnd < DateTime.Now.AddSeconds(gsn.cooldown * -1) || gsn.cooldown < 0) {
				for (int i = 0; i < BlitzHelper.currentUser.activeQuests.Length; i++) {
					// A progress of 1 or more marks a finished goal; one finished goal is enough
					// to queue a single notification.
					if (BlitzHelper.currentUser.activeQuests[i].progress >= 1) {
						QueueNotification(gsn.id, gsn.delaySeconds);
						PlayerPrefs.SetString("LeftAppWithUnclaimedGoals", DateTime.Now.AddSeconds(gsn.cooldown).ToString());
						break;
					}
				}
			}
		}
	}

	void DailyGoalExpireWarning() {
		GSNotifications gsn = GSStaticData<GSNotifications>.ByID("DailyGoalsExpiring");
		if (gsn == null) { return; }

		DateTime cooldownEnd;
		cooldownEnd = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));	//cooldown end time

		// Holds the soonest expiry under a week, with -1 meaning none found yet. It only decides
		// whether to queue; the delay itself comes from gsn.delaySeconds.
		float expireInLessWeek = -1;
		if (BlitzHelper.currentUser != null) {
			if (cooldownEnd < DateTime.Now.AddSeconds(gsn.cooldown * -1) || gsn.cooldown < 0) {
				
				if (DBTimeHelper.initialized && BlitzHelper.currentUser.activeQuests != null && BlitzHelper.currentUser.activeQuests.Length > 0) {
					foreach (ActiveQuest quest in BlitzHelper.currentUser.activeQuests) {
						float time = DBTimeHelper.SecondsUntilTimestamp(quest.expireTs);
						// 604800 is seven days in seconds, so quests that have already expired or
						// expire more than a week out are ignored.
						if (time > 0 && time < 604800 && (expireInLessWeek < 0 || time < expireInLessWeek)) {
							expireInLessWeek = (int)time;		
						} 
					}
					if (expireInLessWeek > 0) {
						QueueNotification(gsn.id, gsn.delaySeconds);
						PlayerPrefs.SetString("DailyGoalsExpiring", DateTime.Now.AddSeconds(gsn.cooldown).ToString());
					}
				}
			}
		}
	}
	void MysteryLetter() {
		GSNotifications gsn = GSStaticData<GSNotifications>.ByID("MysteriousLetterUnread");
		if (gsn == null) { return; }
		
		DateTime cooldownEnd = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));	//cooldown end time
		// Requires the player to hold basic quest keys as well as to have an unread mysterious
		// letter.
		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetItemCategoryCount(ItemCategory.QUEST_KEY_BASIC) > 0) {
			if (cooldownEnd < DateTime.Now.AddSeconds(gsn.cooldown * -1) || gsn.cooldown < 0) {
				List<Mail> messages = MailManager.GetMail();
				if (messages == null) { return; }
				bool unread = false;
				for (int i = 0; i < messages.Count; i++) {
					// A readTS of zero or less marks the letter as unread.
					if (messages[i].mailID == Mail.MYSTERIOUS_LETTER_ID && messages[i].readTS <= 0) {
						unread = true;
						break;
					}
				}
				if (unread) {
					// creationTimestamp is Unix seconds, so it is added to the 1970 UTC epoch and
					// then compared with the server's current time.
					DateTime AccountCreation = new DateTime (1970,1,1,0,0,0,DateTimeKind.Utc).AddSeconds(BlitzHelper.currentUser.creationTimestamp);
					int secondsSinceCreation = Mathf.FloorToInt((float)((DBTimeHelper.GetCurrentDBDateTime() - AccountCreation).TotalSeconds));
					// Queues only within the account's first day. The delay runs to the moment the
					// account is 86400 seconds old, so an account created 20,000 seconds ago gets
					// a delay of 66,400.
					if (secondsSinceCreation < 86400) {
						QueueNotification(gsn.id, 86400 - secondsSinceCreation);			
						PlayerPrefs.SetString("MysteriousLetterUnread", DateTime.Now.AddSeconds(gsn.cooldown).ToString());
					}
				}
			}
		}
	}
	void QuestComplete() {
		GSNotifications gsn = GSStaticData<GSNotifications>.ByID("QuestCompleted");
		if (gsn == null) { return; }

		DateTime cooldownEnd = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));	//cooldown end time
		if (BlitzHelper.currentUser != null) {
			if (cooldownEnd < DateTime.Now.AddSeconds(gsn.cooldown * -1) || gsn.cooldown < 0) {
				if (SideQuestManager.Instance != null && SideQuestManager.Instance.GetCachedUserSideQuests() != null) {
					// Takes the side quest with the earliest endTS. If that quest has already
					// ended, timeOut is not positive and nothing is queued, even when later quests
					// are still running. An empty list gives 0.
					ServerObjects.UserSideQuest nextLeadCompletion = SideQuestManager.Instance.GetCachedUserSideQuests().OrderBy(x => x.endTS).FirstOrDefault();	//oldest timestamp
					int timeOut = nextLeadCompletion == null ? 0 : nextLeadCompletion.endTS - (int)DBTimeHelper.GetCurrentDBTimestamp();
					if (timeOut > 0) {
						QueueNotification(gsn.id, timeOut);
						PlayerPrefs.SetString("QuestCompleted", DateTime.Now.AddSeconds(gsn.cooldown).ToString());
					}
				}
			}
		}
	}

	void BrawlEnding() {
		// Returns early when the data has no BrawlWillEnd definition.
		if (!GSStaticData<GSNotifications>.IDExists("BrawlWillEnd")) {
			return;
		}

		GSNotifications gsn = GSStaticData<GSNotifications>.ByID("BrawlWillEnd");
		if (gsn == null) { return; }

		DateTime cooldownEnd = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));	//cooldown end time
		if (BlitzHelper.currentUser != null) {
			if (cooldownEnd < DateTime.Now.AddSeconds(gsn.cooldown * -1) || gsn.cooldown < 0) {
				// Requires the player's level to be above the pvp unlock level and a cached brawl
				// to be present.
				if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("pvp") && BrawlManager.Instance != null && BrawlManager.Instance.GetBrawlCache() != null) {
					int matchesPlayed = 0;
					for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++) {
						if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i])) {
							matchesPlayed++;			//count placement matches played
						}
					}
					// Queues only once every placement match key is held. The delay is the time
					// until the brawl ends plus the definition's own delay.
					if (matchesPlayed >= DB.PvpDB.s_PlacementMatchkeys.Length) {			//if placement matches all played
						QueueNotification(gsn.id, (int)BrawlManager.Instance.GetBrawlCache().secondsUntilEnd + gsn.delaySeconds);			//then it might be over.
						PlayerPrefs.SetString("BrawlWillEnd", DateTime.Now.AddSeconds(gsn.cooldown).ToString());
					}
				}
			}
		}
	}

}
