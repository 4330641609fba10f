using System;
using Newtonsoft.Json.Linq;
using ServerObjects;

/// <summary>
/// The server's clock ("DB time", Unix seconds in UTC), kept as an offset from the device clock:
/// set at login, marked dirty while the app is in the background, and fetched again when it
/// comes back. Also the UTC-aligned reset times built on it.
/// </summary>
public static class DBTimeHelper
{
	public const string TIMED_KEY_PERIOD_PROPERTY = "timed key period";

	private const long SECONDS_PER_DAY = 24 * 60 * 60;
	private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static bool initialized;

	private static long s_OffsetSeconds;
	private static bool s_Dirty;

	public static void SetLoginTime(long dbTimestamp)
	{
		s_OffsetSeconds = dbTimestamp - ConvertToTimestamp(DateTime.UtcNow);
		s_Dirty = false;
		initialized = true;
	}

	public static void Reset()
	{
		s_OffsetSeconds = 0;
		s_Dirty = false;
		initialized = false;
	}

	public static void SetTimeDirty()
	{
		s_Dirty = true;
	}

	public static bool IsDirty()
	{
		return s_Dirty;
	}

	// Asks the server for its time (the "DBTime" of the reply); the callback runs once the reply is
	// in, whether or not it held a time.
	public static void UpdateTimeFromServer(Action onUpdated)
	{
		ServerManager.Instance.SendMSG_villageGetTime((ServerObj_Response response) =>
		{
			long dbTimestamp;
			if (TryReadDBTime(response, out dbTimestamp))
			{
				SetLoginTime(dbTimestamp);
			}
			else
			{
				s_Dirty = false;
			}
			if (onUpdated != null)
			{
				onUpdated();
			}
		});
	}

	private static bool TryReadDBTime(ServerObj_Response response, out long dbTimestamp)
	{
		dbTimestamp = 0;
		if (response == null || string.IsNullOrEmpty(response.rawJson))
		{
			return false;
		}
		try
		{
			JToken time = JObject.Parse(response.rawJson)["DBTime"];
			if (time == null)
			{
				return false;
			}
			dbTimestamp = time.Value<long>();
			return true;
		}
		catch (Newtonsoft.Json.JsonException)
		{
			return false;
		}
	}

	public static long GetCurrentDBTimestamp()
	{
		return ConvertToTimestamp(DateTime.UtcNow) + s_OffsetSeconds;
	}

	public static DateTime GetCurrentDBDateTime()
	{
		return ConvertToDateTime(GetCurrentDBTimestamp());
	}

	public static DateTime ConvertToDateTime(long timestamp)
	{
		return EPOCH.AddSeconds(timestamp);
	}

	public static long ConvertToTimestamp(DateTime dateTime)
	{
		if (dateTime.Kind == DateTimeKind.Local)
		{
			dateTime = dateTime.ToUniversalTime();
		}
		return (long) (dateTime - EPOCH).TotalSeconds;
	}

	public static long SecondsUntilTimestamp(long timestamp)
	{
		return timestamp - GetCurrentDBTimestamp();
	}

	// The next moment after now that is a whole number of periods since the epoch (UTC), e.g. a
	// period of 28800 gives the next of 00:00, 08:00 and 16:00 UTC.
	public static long NextUTCAlignedPeriod(long periodSeconds)
	{
		long now = GetCurrentDBTimestamp();
		return (now / periodSeconds + 1) * periodSeconds;
	}

	public static long NextUTCAlignedPeriodByProperty(string periodProperty)
	{
		return NextUTCAlignedPeriod(GSProperties.ByIdAsInt(periodProperty));
	}

	// The next UTC midnight, moved by offsetSeconds (a daily reset at 03:00 UTC has 10800).
	public static long NextUTCMidnightTimestamp(long offsetSeconds = 0)
	{
		long now = GetCurrentDBTimestamp();
		return ((now - offsetSeconds) / SECONDS_PER_DAY + 1) * SECONDS_PER_DAY + offsetSeconds;
	}

	public static int GetSecsTillNextDay()
	{
		return (int) (NextUTCMidnightTimestamp() - GetCurrentDBTimestamp());
	}
}
