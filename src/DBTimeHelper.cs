using System;
using UnityEngine;

// The server's clock ("DB time"): the local clock corrected by the offset the server last gave,
// in Unix seconds.
public static class DBTimeHelper
{
	public const string TIMED_KEY_PERIOD_PROPERTY = "timed key period seconds";
	private const long SECONDS_PER_DAY = 24 * 60 * 60;
	private static readonly DateTime s_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	// True once the server has given its time.
	public static bool initialized;

	private static long s_OffsetSeconds;
	private static bool s_Dirty;

	private static long LocalTimestamp()
	{
		return (long)(DateTime.UtcNow - s_Epoch).TotalSeconds;
	}

	public static void Reset()
	{
		s_OffsetSeconds = 0;
		s_Dirty = false;
		initialized = false;
	}

	public static void SetLoginTime(long dbTime)
	{
		s_OffsetSeconds = dbTime - LocalTimestamp();
		s_Dirty = false;
		initialized = true;
	}

	// The clock may have drifted (the app was in the background) until the server is asked again.
	public static void SetTimeDirty()
	{
		s_Dirty = true;
	}

	public static bool IsDirty()
	{
		return s_Dirty;
	}

	public static void UpdateTimeFromServer(Action onComplete)
	{
		ServerManager.Instance.SendMSG_villageGetTime(response =>
		{
			if (response != null && response.success)
			{
				SetLoginTime(response.DBTime);
			}

			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	public static long GetCurrentDBTimestamp()
	{
		return LocalTimestamp() + s_OffsetSeconds;
	}

	public static DateTime GetCurrentDBDateTime()
	{
		return ConvertToDateTime(GetCurrentDBTimestamp());
	}

	public static DateTime ConvertToDateTime(long timestamp)
	{
		return s_Epoch.AddSeconds(timestamp);
	}

	public static long ConvertToTimestamp(DateTime dateTime)
	{
		DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
		return (long)(utc - s_Epoch).TotalSeconds;
	}

	public static int SecondsUntilTimestamp(long timestamp)
	{
		return (int)(timestamp - GetCurrentDBTimestamp());
	}

	// The next multiple of the period, counted from the epoch (so aligned to UTC midnight for a
	// period that divides a day).
	public static long NextUTCAlignedPeriod(long periodSeconds)
	{
		long now = GetCurrentDBTimestamp();
		return (now / periodSeconds + 1) * periodSeconds;
	}

	public static long NextUTCAlignedPeriodByProperty(string property)
	{
		return NextUTCAlignedPeriod(GSProperties.ByIdAsInt(property));
	}

	// The next midnight, UTC shifted by offsetSeconds.
	public static long NextUTCMidnightTimestamp(int offsetSeconds = 0)
	{
		long now = GetCurrentDBTimestamp() - offsetSeconds;
		return (now / SECONDS_PER_DAY + 1) * SECONDS_PER_DAY + offsetSeconds;
	}

	public static int GetSecsTillNextDay()
	{
		return (int)(NextUTCMidnightTimestamp() - GetCurrentDBTimestamp());
	}
}
