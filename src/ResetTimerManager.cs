using System;
using ServerObjects;
using UnityEngine;

// The daily resets: when the free summon key comes back, and how far the player is through the
// week's daily rewards.
public static class ResetTimerManager
{
	public enum ResetType
	{
		freeSummon
	}

	public static string dailyRewardPrefKey = "dailyRewardEndTs";
	private static string s_LastFreeSummonResetPrefKey = "freeSummonResetTs";

	public static int DAILY_SUMMON_KEY_ID
	{
		get { return expandListItem_SummonKey.s_freeSummonKeyID; }
	}

	private static string PeriodProperty(ResetType resetType)
	{
		return DBTimeHelper.TIMED_KEY_PERIOD_PROPERTY;
	}

	// Seconds until the reset of this type next comes round.
	public static float TimeTillNextReset(ResetType resetType)
	{
		return DBTimeHelper.NextUTCAlignedPeriodByProperty(PeriodProperty(resetType)) - DBTimeHelper.GetCurrentDBTimestamp();
	}

	// Once a reset has come round since the key was last given, the server is asked for the free
	// key; the village timer is then set for the next reset.
	public static void DailyKeyTimeCheck(Action onChecked = null)
	{
		long nextReset = DBTimeHelper.NextUTCAlignedPeriodByProperty(PeriodProperty(ResetType.freeSummon));
		int lastReset = PlayerPrefs.GetInt(s_LastFreeSummonResetPrefKey, 0);
		if (lastReset != 0 && lastReset >= nextReset)
		{
			RestartVillageTimer();
			if (onChecked != null)
			{
				onChecked();
			}
			return;
		}

		ServerManager.Instance.SendMSG_doResetableAction(ResetType.freeSummon, response =>
		{
			if (response != null && response.success)
			{
				PlayerPrefs.SetInt(s_LastFreeSummonResetPrefKey, (int)nextReset);
			}
			RestartVillageTimer();
			if (onChecked != null)
			{
				onChecked();
			}
		});
	}

	private static void RestartVillageTimer()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.StartTimedKeyTimer();
		}
	}

	// Days of this week's daily rewards already claimed: the days reached less those waiting.
	public static int DaysClaimed()
	{
		ServerObjects.ServerObj_Response response = DailyRewardsManager.GetDailyRewardsResponse();
		if (response == null || response.dailyLoginRewards == null)
		{
			return 0;
		}
		DailyRewardProgress week = response.dailyLoginRewards.Find(x => x.resetType == DailyRewardsManager.RESET_TYPE_WEEK);
		if (week == null)
		{
			return 0;
		}
		int waiting = week.daysToClaim != null ? week.daysToClaim.Count : 0;
		return Mathf.Max(0, week.curDay - waiting);
	}
}
