/*
 * Schedules the local notifications shown while the app is closed and cancels the ones from the
 * previous run. ClearAndBuildLocalNotificationQueue first cancels every id saved in PlayerPrefs.
 * It then calls TryToNotify for eight types, and each type checks the current user's state before
 * calling ScheduleLocalNotification zero or more times. Each scheduled id is built from the clock,
 * the type's entry in callIDs and a static session counter, then collected in
 * droidSessionNotificationIDs and saved as JSON so the next clear can cancel it. Two PlayerPrefs
 * counters limit the keys and unclaimed-quest reminders to one per streak of app exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using I2.Loc;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// This manages all notifications shown while the app is closed.
/// </summary>
public class LocalNotificationManager : Singleton<LocalNotificationManager> 
{
	/// <summary>
	/// Every value must have an entry in callIDs, or ScheduleLocalNotification logs an error and
	/// schedules nothing for it.
	/// </summary>
	public enum NotificationType
	{
		NoLoginInDays		= 0,
		timeTillLootTokenMax,
		leaveAppWithKeys,
		leaveAppWithUnclaimedQuests,
		DailyQuestExpireWarn,
		NewDailyHeroes,
		ProgressionReminder,
		devtest,
		brawlEnding,
		mysteryLetter,
        questCompleted,       
	}
	/// <summary>
	/// These PlayerPrefs entries count consecutive queue builds in which the user still had keys or
	/// unclaimed quests; the count goes back to 0 once the condition is false.
	/// </summary>
	private const string	leaveAppWithKeysRepeatLimitPrefKey		= "leaveAppWithKeysRepeatLimit";
	private const string	leaveAppWithQuestsRepeatLimitPrefKey	= "leaveAppWithQuestsRepeatLimit";
	private const int		oneWeekInSeconds						= 604800; // 60 * 60 * 24 * 7

	/// <summary>
	/// With a limit of 1, a reminder is scheduled only when the stored count is 0, so only on the
	/// first exit of a streak. The unclaimed-quests case uses this limit too.
	/// </summary>
	private const int		leaveAppWithKeysRepeatLimit				= 1;

	//Notification IDs from android device notifications (don't think apple needs this)
	private const string	droidPrefKey = "droidNotifyPref"; // saves a list of android notificationIDs
	
	// Store notification ids associated with the local notifications
	private readonly static Dictionary<NotificationType, int> callIDs = new Dictionary<NotificationType, int>()
	{
		{NotificationType.leaveAppWithKeys,			002},
		{NotificationType.leaveAppWithUnclaimedQuests,003},
		{NotificationType.timeTillLootTokenMax,		001},
		{NotificationType.NoLoginInDays,			000},
		{NotificationType.DailyQuestExpireWarn,		004},
		{NotificationType.NewDailyHeroes,			005},
		{NotificationType.ProgressionReminder,		006},
        {NotificationType.devtest,                  007},
		{NotificationType.brawlEnding,			    008},
		{NotificationType.mysteryLetter,			009},
		{NotificationType.questCompleted,			010}
	};
    /// <summary>
    /// These two types skip CheckNotificationTimeRestrictions, so their five-minute reminders are
    /// sent whatever that check would decide.
    /// </summary>
    private static readonly HashSet<NotificationType> TIME_RESTRICTION_EXCEPTIONS = new HashSet<NotificationType>()
    {
        NotificationType.leaveAppWithUnclaimedQuests,
        NotificationType.leaveAppWithKeys
    };

	//this adds in a component to every notificationID so we don't have any duplicate notificationIDs
	private static int sessionNotificationCount = 1;

	// nullify existing push notifications
	// necessary for android because of api limitations
	public void ClearNotificationQueue()
	{
		// Cancels only when ids were saved; the session list is also cleared only in this branch.
		if(PlayerPrefs.HasKey(droidPrefKey))
		{
			List<int> notifyList = JsonConvert.DeserializeObject<List<int>>(PlayerPrefs.GetString(droidPrefKey));
			foreach (int id in notifyList)
			{
				LocalNotification.CancelNotification(id);
			}
			// Removing the key means a later clear cancels nothing until
			// ClearAndBuildLocalNotificationQueue saves new ids.
			PlayerPrefs.DeleteKey(droidPrefKey);
			droidSessionNotificationIDs.Clear();
		}
	}

	//android stuff to save the position
	private List<int> droidSessionNotificationIDs = new List<int>();

	public void ClearAndBuildLocalNotificationQueue()
	{
		// Clearing first keeps reminders from an earlier exit from firing alongside the new set.
		ClearNotificationQueue();
		
		TryToNotify(NotificationType.NoLoginInDays);
		TryToNotify(NotificationType.timeTillLootTokenMax);
		TryToNotify(NotificationType.leaveAppWithKeys);
		TryToNotify(NotificationType.leaveAppWithUnclaimedQuests);
		TryToNotify(NotificationType.DailyQuestExpireWarn);
        TryToNotify(NotificationType.brawlEnding);
		TryToNotify(NotificationType.mysteryLetter);
		TryToNotify(NotificationType.questCompleted);

		// When nothing was scheduled the key stays deleted, so the next clear has nothing to
		// cancel.
		if(droidSessionNotificationIDs.Count > 0)
		{
			string json = JsonConvert.SerializeObject(droidSessionNotificationIDs);
			PlayerPrefs.SetString(droidPrefKey, json);
		}
	}

	#region Schedule Notifications:
	/// <summary>
	/// seconds is the delay from now; it is turned into milliseconds when sent.
	/// </summary>
	public void ScheduleLocalNotification(string alertHead, string alertBody, int seconds, NotificationType noticeType)
	{
        DateTime time = default(DateTime);
        // For exempt types the check is never called, so time stays default(DateTime) and the log
        // below prints that default value.
        if (!TIME_RESTRICTION_EXCEPTIONS.Contains(noticeType) && PushNotificationManager.CheckNotificationTimeRestrictions(seconds, out time))
            return;
        

		Debug.Log("LocalNotificationManager.ScheduleLocalNotification" + ": Attempting to schedule local notification " + noticeType.ToString() + " at "
			+ time.ToLongTimeString() + " on "
			+ time.ToLongDateString() + ".");

        // Without a call id the id cannot be built, so the request is dropped.
        if (!callIDs.ContainsKey(noticeType))
        {
            Debug.LogError("[LOCAL NOTIFICATIONS] android ID not added to the dictionary for notificationType: " + noticeType.ToString());
            return;
        }

        //create the id in a few steps
        string id = DateTime.UtcNow.Ticks.ToString() + callIDs[noticeType].ToString() + sessionNotificationCount.ToString();
        // Keeps only the tail of the string: the last digits of the tick count, then the call id,
        // then the counter. For example, an 18-digit tick count ending in 4567, call id 2 and
        // counter 3 give a 20-character string, and removing 14 characters leaves "456723".
        id = id.Remove(0, 14);
        int notifID = 0;

        // If the trimmed string does not fit in an int, TryParse fails and notifID is 0.
        int.TryParse(id, out notifID);

        // The long cast keeps the millisecond value from overflowing int: 30 days is 2,592,000 s,
        // which is 2,592,000,000 ms.
        LocalNotification.SendNotification(notifID, seconds * (long)1000, alertHead, alertBody, ColorConstants.androidNotificationColor, false, true, true, string.Empty);

		// The notification has already been sent, so a duplicate is only logged and kept out of
		// the saved list.
		if(droidSessionNotificationIDs.Contains(notifID))
		{
			Debug.LogError("[LOCAL NOTIFICATION ANDROID] duplicate notification IDs found! id:" + notifID);
		}
		else
		{
			droidSessionNotificationIDs.Add(notifID);
		}

		// The counter is static and never reset, so it keeps growing across rebuilds within one
		// process and makes each id's suffix differ.
		sessionNotificationCount++;
	}
	#endregion

	#region Try to Notify
	private void TryToNotify (NotificationType nt)
	{
		switch(nt)
		{
		case NotificationType.devtest:
			ScheduleLocalNotification("Dark Moon", "Test notification", 10, nt);
			break;
		case NotificationType.leaveAppWithKeys:
			// Example streak: on the first exit with keys the stored count is 0, so the reminder
			// is scheduled and 1 is stored. On the next exit 1 is not below the limit, so nothing
			// is scheduled and 2 is stored. An exit with no keys resets it to 0.
			if(BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetItemCategoryCount(ItemCategory.QUEST_KEY_BASIC) > 0)
			{
				int repeatLimit = PlayerPrefs.GetInt(leaveAppWithKeysRepeatLimitPrefKey, 0);

				if(repeatLimit < leaveAppWithKeysRepeatLimit)
				{
					string tKeysBody = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_ForgotToSummon;
					ScheduleLocalNotification(ScriptLocalization.TXT_UI_GameName_DarkMoon, tKeysBody, MinutesToSeconds(5), nt);
				}
				PlayerPrefs.SetInt(leaveAppWithKeysRepeatLimitPrefKey, ++repeatLimit);
			}
			else
			{
				PlayerPrefs.SetInt(leaveAppWithKeysRepeatLimitPrefKey, 0);
			}
			break;
		// Finds the quest closest to expiring among those ending within a week and warns four
		// hours before it ends.
		case NotificationType.DailyQuestExpireWarn:
			bool bHasActiveQuestsSetup = false;
			int secondsUntilEarliestQuestExpires = int.MaxValue;
			
			if (DBTimeHelper.initialized && BlitzHelper.currentUser != null)
			{
				if (BlitzHelper.currentUser.activeQuests != null && BlitzHelper.currentUser.activeQuests.Length > 0)
				{
					foreach (ActiveQuest activeQuest in BlitzHelper.currentUser.activeQuests)
					{
						//if quest's expire time is less than one weeks time
						float quest_Expire_Timestamp_to_secondsRemaining = DBTimeHelper.SecondsUntilTimestamp(activeQuest.expireTs);						
						// Quests a week or more away are ignored and do not count as set up.
						if (quest_Expire_Timestamp_to_secondsRemaining < oneWeekInSeconds)
						{
							bHasActiveQuestsSetup = true;
							if (quest_Expire_Timestamp_to_secondsRemaining < secondsUntilEarliestQuestExpires)
							{
								//update with the sooner expiring quest so we get the most current expiration
								secondsUntilEarliestQuestExpires = (int)quest_Expire_Timestamp_to_secondsRemaining;
							}
						}
					}
				}
				
				if (bHasActiveQuestsSetup)
				{
					int h4 = HoursToSeconds(4);
					//schedule notif with seconds until first upcoming quest expiration
					string tBodyInfo = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_DailyGoalsTimeIsAlmostUp;	
					// Example: the earliest quest expires in 10 hours (36000 s), so the delay is
					// 36000 - 14400 = 21600 s. If it expires in under four hours the delay is
					// negative and is passed on as it is.
					ScheduleLocalNotification(ScriptLocalization.TXT_UI_GameName_DarkMoon, tBodyInfo, (secondsUntilEarliestQuestExpires - h4), nt);
				}
			}

			break;
		case NotificationType.leaveAppWithUnclaimedQuests:
			if(BlitzHelper.currentUser != null)
			{
				//determine whether any of the users quests are completed but not yet claimed.
				bool bUnclaimedQuestsFound = false;
				for(int i = 0; BlitzHelper.currentUser.activeQuests != null && i < BlitzHelper.currentUser.activeQuests.Length; i++)
				{
					// A progress of 1 or more is treated as completed but not yet claimed.
					if(BlitzHelper.currentUser.activeQuests[i].progress >= 1)
					{
						bUnclaimedQuestsFound = true;
						break;	//just need to find 1 for the notification to show
					}
				}
				
				if(bUnclaimedQuestsFound)
				{
					int repeatLimit = PlayerPrefs.GetInt(leaveAppWithQuestsRepeatLimitPrefKey, 0);

					// Same one-per-streak counting as the keys reminder, but with its own
					// PlayerPrefs key.
					if(repeatLimit < leaveAppWithKeysRepeatLimit)
					{
						string body = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_ForgotToClaimDailyGoal;
						ScheduleLocalNotification(ScriptLocalization.TXT_UI_GameName_DarkMoon, body, MinutesToSeconds(5), nt);
					}
					PlayerPrefs.SetInt(leaveAppWithQuestsRepeatLimitPrefKey, ++repeatLimit);
				}
				else
				{
					PlayerPrefs.SetInt(leaveAppWithQuestsRepeatLimitPrefKey, 0);
				}
			}	
			break;
		case NotificationType.timeTillLootTokenMax:
			if(BlitzHelper.currentUser != null)
			{	
				float maxStamTimeRemaining = Singleton<QuickLootStaminaManager>.Instance.GetSecondsUntilFullQuickLootStam();
				
				// Skips the reminder when the stamina is already full or about to be.
				if (maxStamTimeRemaining > 10) //don't notify if max stam time remaining is around a second (or less in practice)
				{
					ScheduleLocalNotification(ScriptLocalization.TXT_UI_GameName_DarkMoon, ScriptLocalization.TXT_SCRIPTS_LocalNotifications_EnergyIsFull, (int)maxStamTimeRemaining, nt);
				}
			}
			break;
		case NotificationType.NoLoginInDays:
			if(BlitzHelper.currentUser != null)
			{
				string notifBody4 = string.Empty;
				
				// Picks the text for the first battle in the chain 107, 207 … 707 whose winKey the
				// user does not hold yet. If none match, the generic text is used.
				if(BattleDB.s_Battles.ContainsKey(107) && !BlitzHelper.currentUser.keys.ContainsKey(BattleDB.s_Battles[107].winKey))
					notifBody4 = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_NoLoginSkein;
				else if(BattleDB.s_Battles.ContainsKey(207) && !BlitzHelper.currentUser.keys.ContainsKey(BattleDB.s_Battles[207].winKey))
					notifBody4 = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_NoLoginCaerholme;
				else if(BattleDB.s_Battles.ContainsKey(307) && !BlitzHelper.currentUser.keys.ContainsKey(BattleDB.s_Battles[307].winKey))
					notifBody4 = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_NoLoginTumbledowns;
				else if(BattleDB.s_Battles.ContainsKey(407) && !BlitzHelper.currentUser.keys.ContainsKey(BattleDB.s_Battles[407].winKey))
					notifBody4 = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_NoLoginStormfurBay;
				else if(BattleDB.s_Battles.ContainsKey(507) && !BlitzHelper.currentUser.keys.ContainsKey(BattleDB.s_Battles[507].winKey))
					notifBody4 = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_NoLoginTrelis;
				else if(BattleDB.s_Battles.ContainsKey(607) && !BlitzHelper.currentUser.keys.ContainsKey(BattleDB.s_Battles[607].winKey))
					notifBody4 = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_NoLoginFenlands;
				else if(BattleDB.s_Battles.ContainsKey(707) && !BlitzHelper.currentUser.keys.ContainsKey(BattleDB.s_Battles[707].winKey))
					notifBody4 = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_NoLoginIbrim;
				else
					notifBody4 = ScriptLocalization.TXT_SCRIPTS_LocalNotifications_NoLoginGeneric;

				// Each day count gets its own notification, and the session counter makes each id
				// different. For example, 3 days is DaysToSeconds(3) = 259200 s.
				int[] days = { 3, 5, 7, 10, 14, 20, 30 };
				//schedule to notify at certain day intervals
				for(int i = 0; i < days.Length; i ++)
				{
					ScheduleLocalNotification(ScriptLocalization.TXT_UI_GameName_DarkMoon, notifBody4, DaysToSeconds(days[i]), nt);
				}
			}
			break;
		case NotificationType.brawlEnding:
            // Only for users above the pvp unlock level while brawl data is cached; the reminder
            // fires one day before the brawl ends.
            if(BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("pvp") && BrawlManager.Instance.GetBrawlCache() != null)
            {
                int deltaSeconds = DaysToSeconds(1);
                ScheduleLocalNotification(ScriptLocalization.TXT_UI_GameName_DarkMoon,ScriptLocalization.TXT_SCRIPTS_LocalNotifications_BrawlEndingSoon, (int)BrawlManager.Instance.GetBrawlCache().secondsUntilEnd - deltaSeconds, nt);
            }
			break;
		case NotificationType.mysteryLetter:
			if(BlitzHelper.currentUser != null)
			{
				// Get user's mail
				List<Mail> mail = MailManager.GetMail();
				if(mail == null)
				{
					break;
				}
				
				// Check if any of their mail is from the mysterious mail sender
				bool bMysteriousMailPresent = false;
				for(int i = 0; i < mail.Count; i++)
				{
					// Only an unread letter (readTS of 0 or less) counts.
					if(mail[i].mailID == Mail.MYSTERIOUS_LETTER_ID && mail[i].readTS <= 0)
					{
						bMysteriousMailPresent = true;
					}
				}
				
				// If that sender is present
				if(bMysteriousMailPresent)
				{
					// The value is built from creationTimestamp, read as Unix seconds.
					DateTime lastLoginDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(BlitzHelper.currentUser.creationTimestamp);
					int secondsFromLogin = Mathf.FloorToInt((float)(DBTimeHelper.GetCurrentDBDateTime() - lastLoginDateTime).TotalSeconds);
					
					// Fires 24 hours after that timestamp. For example, 3600 s after it the delay
					// is 86400 - 3600 = 82800 s. After 24 hours nothing is scheduled.
					if(secondsFromLogin < 86400)
					{
						ScheduleLocalNotification(ScriptLocalization.TXT_UI_GameName_DarkMoon, ScriptLocalization.TXT_SCRIPTS_LocalNotifications_MysteriousLetter, 86400 - secondsFromLogin, nt);
					}
				}
			}
			break;
        case NotificationType.questCompleted:
            if (Singleton<SideQuestManager>.Instance != null && Singleton<SideQuestManager>.Instance.userSideQuests != null)
            {
                foreach (ServerObjects.UserSideQuest sideQuest in Singleton<SideQuestManager>.Instance.userSideQuests)
                {
                    // Schedules one notification per user side quest, due at its endTS measured
                    // against the current DB timestamp.
                    int sideQuestDeltaTime = sideQuest.endTS - (int)DBTimeHelper.GetCurrentDBTimestamp();

                    Debug.Log("Scheduling a quest completed notifcation for sideQuestID: " + sideQuest.sideQuestID);
                    ScheduleLocalNotification(ScriptLocalization.TXT_UI_GameName_DarkMoon, ScriptLocalization.TXT_SCRIPTS_LocalNotifications_QuestCompleted, sideQuestDeltaTime, nt);
                }
            }            
            break;
            
		}
	}
	#endregion
	
	#region Util Functions
	private int MinutesToSeconds(int m)
	{
		return m * 60;
	}

	private int HoursToSeconds(int h)
	{
		return h * 60 * 60;
	}

	/// <summary>
	/// Goes through hours: for example, 3 days becomes HoursToSeconds(72) = 259200 s.
	/// </summary>
	private int DaysToSeconds(int d)
	{
		return HoursToSeconds(d * 24);
	}
	#endregion

	#region Permission Checks
	private bool permissionsReceived = false;

	/// <summary>
	/// Calls onComplete with true right away and asks for nothing. A null callback makes it do
	/// nothing.
	/// </summary>
	public void RequestPermission (Action<bool> onComplete = null)
	{
		//android does not need permission
		if (onComplete != null)
		{
			onComplete(true);
		}
	}
	#endregion
}
