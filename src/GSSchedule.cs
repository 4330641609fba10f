/*
 * Loads schedule records as static data and turns them into typed event objects that can be looked
 * up by date, item ID or link ID. GetSchedulablesForDateRange filters every record by player
 * level, key, A/B group and padded time window. It then builds each match through GetSchedulable,
 * which takes the event_type enum name as a type name, calls that type's static IDExists and
 * FromStatic by reflection, and caches the instance by record id. The static lookup dictionaries
 * are emptied together in OnClearStaticCache. Instance properties work out the current phase from
 * start, end and the pre and post hours, measured against the database clock.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// GSSchedule
/// Static Data class for Schedules
/// 
/// time notes
/// -scheduling works in pacific time. nothing should change if we change to more of a default regional setting later.
/// -phaseStart and phaseEnd are desired times in PST
/// </summary>
[System.Serializable]
public class GSSchedule : GSStaticData<GSSchedule>
{
	/// <summary>
	/// Filled in one pass on the first ByScheduleItemID call that finds data; when scheduleItemIDs
	/// repeat, the first record enumerated wins.
	/// </summary>
	static Dictionary<string,GSSchedule> byScheduleItemID = new Dictionary<string, GSSchedule>(); 
    static string s_LowLevelSuffix;

    public static string LowLevelSuffix
    {
        get
        {
            // A null here means the property has not been read yet, so a lookup that returns null
            // is repeated on every access.
            if (s_LowLevelSuffix == null)
                s_LowLevelSuffix = GSProperties.ByIdAsString("schedule low level suffix");
            return s_LowLevelSuffix;
        }
    }

	/// <summary>
	/// CurrentDate is in PST
	/// </summary>
	public static List<T> GetSchedulablesForCurrentDate<T>() where T : class, ISchedulable
	{
		DateTime start = DBTimeHelper.GetCurrentDBDateTime();
		// Start and end are the same instant, so the range test only asks whether now lies inside
		// a record's padded window.
		DateTime end = start;

		return GetSchedulablesForDateRange<T>(start, end);
	}

	/// <summary>
	/// Get all schedulables that should currently display a Tracker badge, to
	/// be used only for Tracker badge tallying. Note that this should not call UpdateSchedule
	/// </summary>
	public static List<ISchedulable> GetSchedulablesForTrackerBadges()
	{
		DateTime start = DBTimeHelper.GetCurrentDBDateTime();
		DateTime end = start;

		// Passing true replaces the minimum-level check with hudBadgeVisibleLevel, so a badge can
		// count before the player reaches minPlayerLevel; the maximum-level check still applies.
		List<ISchedulable> schedulables = GetSchedulablesForDateRange<ISchedulable>(start, end, true);
		return schedulables;
	}

	/// <summary>
	/// Does the work of grabbing the right schedulables.
	/// </summary>
	public static List<ISchedulable> GetSchedulablesForCurrentDate()
	{
		return GetSchedulablesForCurrentDate<ISchedulable>();
	}

	public static List<T> GetSchedulablesForDateRange<T>(DateTime start, DateTime end)
		where T : class, ISchedulable
	{
		return GetSchedulablesForDateRange<T>(start, end, false);
	}

	public static List<T> GetSchedulablesForDateRange<T>(DateTime start, DateTime end, bool includeEarlyHudBadges)
		where T : class, ISchedulable
	{
		List<T> schedulables = new List<T>();

		if (data == null)
		{
			return schedulables;
		}

		// With no current user the level is taken as 1 for every level check below.
		int playerLevel = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 1;
		string abTest = BlitzPlayerPrefs.GetString("abTest", null);
		foreach (GSSchedule schedule in data.Values)
		{
			// Example: hudBadgeVisibleLevel 5, minPlayerLevel 10, player level 7 keeps the record
			// in early-badge mode but drops it in normal mode; a limit of zero or less means no
			// limit.
			if (includeEarlyHudBadges && schedule.hudBadgeVisibleLevel > playerLevel)
			{
				continue;
			}
			else if ((!includeEarlyHudBadges && schedule.minPlayerLevel > 0 && playerLevel < schedule.minPlayerLevel) ||
				(schedule.maxPlayerLevel > 0 && playerLevel > schedule.maxPlayerLevel))
			{
				continue;
			}

			// With no logged-in user, a schedule with keyRequired above zero is skipped.
			if (schedule.keyRequired > 0 && (BlitzHelper.currentUser == null || !BlitzHelper.currentUser.HasKey(schedule.keyRequired)))
			{
				// User doesn't have the required key(s).
				continue;
			}

			// A null abTestGroup shows the record to everyone; a null stored preference matches
			// only those records.
			if (schedule.abTestGroup != null && abTest != schedule.abTestGroup)
			{
				// User is not in the correct AB test group.
				continue;
			}

			// Only the two ends of the range are tested against the window, not whether the range
			// overlaps it.
			if (!schedule.isDateWithin(start) && !schedule.isDateWithin(end))
			{
				continue;
			}

			// this version will create a specific instance of the schedulable
			// so we can grab data specific to it
			T schedulableData = GetSchedulable(schedule) as T;
			// GetSchedulable returns null when the type lookup fails or IDExists is false, and the
			// as-cast gives null when the instance is not a T.
			if (schedulableData == null)
			{
				// We should never have this kind of data inconsistency
				continue;
			}

			// Instances come from the shared cache in GetSchedulable, so each query calls this
			// again on the same object.
			schedulableData.CreatePhaseMessage();
			schedulables.Add(schedulableData);
		}

		// sort by priority desc
		schedulables = schedulables.OrderBy(x => -x.schedule.priority).ToList();

		// OrderBy is stable, so records with equal priority keep the order in which data.Values
		// enumerated them.
		return schedulables;
	}

	public static List<ISchedulable> GetSchedulablesForDateRange(DateTime start, DateTime end)
	{
		return GetSchedulablesForDateRange<ISchedulable>(start, end);
	}

	/// <summary>
	/// Gives a null itemID no early exit; an unknown ID logs a warning and returns null, and with
	/// no data it returns null silently.
	/// </summary>
	public static GSSchedule ByScheduleItemID(string itemID)
	{
		if (data != null)
		{
			//init cache
			if (byScheduleItemID.Count <= 0)
			{
				foreach(GSSchedule item in data.Values)
				{
					if(byScheduleItemID.ContainsKey(item.scheduleItemID) == false)
						byScheduleItemID.Add(item.scheduleItemID, item);
				}
			}

			if(byScheduleItemID.ContainsKey(itemID))
				return byScheduleItemID[itemID];

			Debug.LogWarning("schedule item " + itemID + " was not found!");
		}

		return null;
	}



	/// <summary>
	/// Builds the full current-date list on each call and matches the exact runtime type, so
	/// subclasses of T never match; without a match it gives default(T), which is null for
	/// reference types.
	/// </summary>
	public static T GetPhase<T>(ScheduleState state) where T : ISchedulable
	{
		List<ISchedulable> schedulables = GetSchedulablesForCurrentDate();

		foreach (ISchedulable schedulable in schedulables)
		{
			if (schedulable.GetType() == typeof (T) && schedulable.schedule.state == state)
				return (T)schedulable;
		}
		return default(T);
	}

	/// <summary>
	/// Same exact-type and state matching as GetPhase, but keeps every match in priority order.
	/// </summary>
	public static List<T> GetPhaseAll<T>(ScheduleState state) where T : ISchedulable
	{
		List<T> schedulables = new List<T>();
		List<ISchedulable> schedules = GetSchedulablesForCurrentDate();
		foreach (ISchedulable schedulable in schedules)
		{
			if (schedulable.GetType() == typeof (T) && schedulable.schedule.state == state)
				schedulables.Add((T)schedulable);
		}
		return schedulables;
	}

	/// <summary>
	/// GetSchedulable passes each member's name to Type.GetType, so the names must match event
	/// class names exactly.
	/// </summary>
	public enum EventType
	{
		Invalid			= 0,
		misc			= 1,
		ChallengeEvent	= 2,
		InvasionEvent	= 3,
		BountyEvent		= 4,
		ProgressionEvent= 5,
		StoreEvent		= 6,
		News			= 7,
		ArenaChallengeEvent		= 8,
		Mail			= 9,
		ReadoutEvent	= 10,
		LeaderboardEvent = 11,
		RewardEvent		= 12,
		DiceEvent		= 13,
		TieredGacha		= 14,
		TournamentEvent	= 15,
		SharedRewardEvent = 16,
		ExpEvent		= 17,
		CharacterEvent	= 18,
		RaidEvent		= 19,
	}

	/// <summary>
	/// Key passed to the event type's IDExists and FromStatic, and searched by ByItemID and
	/// ByScheduleItemID.
	/// </summary>
	public string scheduleItemID;
	[JsonProperty("event_type")]
	[JsonConverter(typeof(EventTypeConverter))]
	public EventType event_type;
	public DateTime start; // we assume when these are deserialized with our converter that they're already converted to PST
	public DateTime end;
	/// <summary>
	/// Pad the window around start and end: start 12:00, end 18:00, prePhaseHours 2 and
	/// postPhaseHours 1.5 give a window of 10:00 to 19:30.
	/// </summary>
	public float prePhaseHours;
	public float postPhaseHours;
	public int hudBadgeVisibleLevel = 0;
	/// <summary>
	/// Only the value 1 makes PostRuntimeFill localize hudBefore and hudAfter.
	/// </summary>
	public int showsHudBadge = 1;
	public string badgeLoc;
	public string badgeColor;
	public string hudBefore;
	public string localizedHudBefore;
	public string hudDuring;
	public string hudAfter;
	public string localizedHudAfter;
	public string hudIcon;
	public string region;
	public string abTestGroup;
	/// <summary>
	/// Above zero, the current user must pass HasKey with this value.
	/// </summary>
	public int keyRequired;
	public bool isPersonal;
	public float personalHoursAfterInstall;
	public float personalDurationHours;
	public int pvpTierRequired;
	public string hasCharacter; // If populated, the user has to own this character to be eligible for this event.
	public string doesNotHaveCharacter; // If populated, the user needs to not own this character to be eligible for this event.
	public float priority = 0.0f;
	public bool enabled = false;

	/// <summary>
	/// Zero or below, as in the default, means no limit.
	/// </summary>
	public int minPlayerLevel = -1;
	public int maxPlayerLevel = -1;

	/// <summary>
	/// StoryId picks one of these by the current phase.
	/// </summary>
	public int prePhaseStoryId = -1;
	public int storyId = -1;
	public int postPhaseStoryId = -1;

	public string prePhaseChat;
	public string mainPhaseChat;
	public string postPhaseChat;

	/// <summary>
	/// Records sharing this value are grouped by ByLinkID.
	/// </summary>
	public string linkingId;

	// Cached variants of timestamps to avoid excessive calculations.
	long mainPhaseStartTimestamp = -1;
	/// <summary>
	/// A value of -1 means not yet computed; once computed, a value is not refreshed if start, end
	/// or prePhaseHours change.
	/// </summary>
	long prePhaseStartTimestamp = -1;
	long postStartTimestamp = -1;

    public GSSchedule()
    {

    }

    // Static cache.
    static Dictionary<string, ISchedulable> s_CachedSchedulables = new Dictionary<string, ISchedulable>();
	
	protected override void OnClearStaticCache()
	{
		byScheduleItemID.Clear ();
		s_CachedSchedulables.Clear();
		s_ByLinkID.Clear();
		s_ByItemID.Clear();
	}

	/// <summary>
	/// Returns a GSSchedule object specific to its type
	/// </summary>
	public static T GetSchedulable<T>(GSSchedule schedulable) where T : class, ISchedulable
	{
		// Uses T itself as the type to reflect on, not event_type. The cache is keyed by record id
		// alone, so an instance built earlier under another type is returned and can fail this
		// cast.
		return GetSchedulable(schedulable, typeof (T)) as T;
	}

	public static T GetSchedulableByItem<T>(string scheduleID) where T : class, ISchedulable
	{
        // Gives null when no record has this item ID.
        GSSchedule schedule = GSSchedule.ByItemID(scheduleID);
        if (schedule != null)
			return GSSchedule.GetSchedulable<T>(schedule);
        return null;
	}

	public static ISchedulable GetSchedulable(GSSchedule schedulable)
	{
		// Type.GetType with a bare name searches only the calling assembly and mscorlib, so event
		// classes must be reachable by that unqualified name.
		string type = schedulable.event_type.ToString();
		Type eventType = Type.GetType(type);
		if (eventType == null)
		{
			Debug.LogError(Core.Str.Build("GSSchedule.GetSchedulable() ", schedulable.id, " has invalid type ", type));
			return null;
		}

		return GetSchedulable(schedulable, eventType);
	}

	public static ISchedulable GetSchedulableByItem(string scheduleID)
	{
		GSSchedule schedulable = ByItemID(scheduleID);
		if (schedulable != null)
		{
			return GetSchedulable(schedulable);
		}
		Debug.LogError(Core.Str.Build("GSSchedule.GetSchedulable() Could not find schedulable for id " + scheduleID));
		return null;
	}

	/// <summary>
	/// Checks the cache first. On a miss, it builds the instance only when IDExists(scheduleItemID)
	/// is true, calling FromStatic(scheduleItemID, record). A false IDExists caches nothing, so the
	/// reflection runs again on the next call.
	/// </summary>
	public static ISchedulable GetSchedulable(GSSchedule schedulable, Type eventType)
	{
		string scheduleID = schedulable.scheduleItemID;

		if (!s_CachedSchedulables.ContainsKey(schedulable.id))
		{
			var idExistsMethod = eventType.GetMethod("IDExists", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
			Debug.Assert(idExistsMethod != null, Core.Str.Build("GSSchedule.GetSchedulable() ", schedulable.id, " of type ", eventType.ToString(), " does not contain a definition for IDExists()" ));
			if (idExistsMethod != null && (bool)idExistsMethod.Invoke(null, new object[] { scheduleID }))
			{
				var fromStatic = eventType.GetMethod("FromStatic", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
				Debug.Assert(fromStatic != null, Core.Str.Build("GSSchedule.GetSchedulable() ", schedulable.id, " of type ", eventType.ToString(), " does not contain a definition for FromStatic()" ));
				if (fromStatic != null)
				{
					// Whatever FromStatic returns is cached, a null included, and that value is
					// returned on later calls.
					ISchedulable schedulableInstance = (ISchedulable)fromStatic.Invoke(null, new object[] { scheduleID, schedulable });
					s_CachedSchedulables.Add(schedulable.id, schedulableInstance);
					return schedulableInstance;
				}
			}
		}
		else
		{
			return s_CachedSchedulables[schedulable.id];
		}

		return null;
	}

	/// <summary>
	/// Callers receive the cached list objects themselves, so changing a returned list changes
	/// later ByLinkID results.
	/// </summary>
	static Dictionary<string, List<ISchedulable>> s_ByLinkID = new Dictionary<string, List<ISchedulable>>();
	static Dictionary<string, GSSchedule> s_ByItemID = new Dictionary<string, GSSchedule>();

	public static List<ISchedulable> ByLinkID(string linkID)
	{
		// An empty link ID gives a fresh list that is not cached.
		if (Core.Str.IsEmpty(linkID))
		{
			return new List<ISchedulable>();
		}

		List<ISchedulable> schedules = null;
		if (s_ByLinkID.TryGetValue(linkID, out schedules))
		{
			return schedules;
		}

		schedules = new List<ISchedulable>();
		// Cached before the scan, so an ID with no matching records stays cached as an empty list.
		s_ByLinkID.Add(linkID, schedules);

		foreach (var schedule in data.Values)
		{
			if (Core.Str.Equals(schedule.linkingId, linkID))
			{
				ISchedulable schedulable = GetSchedulable(schedule);
				if (schedulable != null)
				{
					schedules.Add(schedulable);
				}
			}
		}

		return schedules;
	}

	/// <summary>
	/// Returns all schedulables of a given type linked to the given ID
	/// </summary>
	public static List<T> GetLinkedEvents<T>(string linkID) where T : class, ISchedulable
	{
		// Filters with an as-cast, so subclasses of T are kept, unlike the exact type match in
		// GetPhase.
		List<ISchedulable> linkedSchedules = GSSchedule.ByLinkID(linkID);
		List<T> linkedEvents = new List<T>();
		for (int i = 0; i < linkedSchedules.Count; i++)
		{
			T linkedEvent = linkedSchedules[i] as T;
			if (linkedEvent != null)
			{
				linkedEvents.Add(linkedEvent);
			}
		}
		return linkedEvents;
	}
    
    /// <summary>
    /// Caches only IDs that are found; a miss rescans all data on every call, and the first
    /// matching record wins.
    /// </summary>
    public static GSSchedule ByItemID(string itemID)
	{
		if (Core.Str.IsEmpty(itemID))
		{
			return null;
		}

		GSSchedule schedule = null;
		if (s_ByItemID.TryGetValue(itemID, out schedule))
		{
			return schedule;
		}

		foreach (var test in data.Values)
		{
			if (Core.Str.Equals(test.scheduleItemID, itemID))
			{
				s_ByItemID.Add(itemID, test);
				return test;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Each bound is exclusive on its upper side: with start 12:00, end 18:00, pre 2 and post 1,
	/// 9:59 is Future, 10:00 PrePhase, 12:00 MainPhase, 18:00 PostPhase and 19:00 Ended; zero pre
	/// hours skips PrePhase.
	/// </summary>
	public ScheduleState state
	{
		get
		{
			var now = DBTimeHelper.GetCurrentDBDateTime();
			var startPre = start.AddHours(-prePhaseHours);
			var startMain = start;
			var endMain = end;
			var endPost = end.AddHours(postPhaseHours);

			if (now < startPre)
				return ScheduleState.Future;
			if (now < startMain)
				return ScheduleState.PrePhase;
			if (now < endMain)
				return ScheduleState.MainPhase;
			if (now < endPost)
				return ScheduleState.PostPhase;
			return ScheduleState.Ended;
		}
	}

	/// <summary>
	/// Zero outside the main phase; the state check and the subtraction each read the clock
	/// separately.
	/// </summary>
	public TimeSpan timeRemaining
	{
		get
		{
			if (state != ScheduleState.MainPhase)
			{
				return TimeSpan.Zero;
            }
		    return end - DBTimeHelper.GetCurrentDBDateTime();
		}
	}

	public TimeSpan timeTillStart
	{
		get
		{
			if (state != ScheduleState.PrePhase)
			{
				return TimeSpan.Zero;
			}
			return start - DBTimeHelper.GetCurrentDBDateTime();
		}
	}

    public long MainPhaseStartTimestamp
    {
		get
		{
			if (mainPhaseStartTimestamp < 0L)
			{
				mainPhaseStartTimestamp = DBTimeHelper.ConvertToTimestamp(start);
			}

			return mainPhaseStartTimestamp;
		}
	}

    public long PrePhaseStartTimestamp
    {
		get
		{
			if (prePhaseStartTimestamp < 0L)
			{
				prePhaseStartTimestamp = DBTimeHelper.ConvertToTimestamp(start.AddHours(-prePhaseHours));
			}

			return prePhaseStartTimestamp;
		}
	}

    /// <summary>
    /// Converts end unchanged, the moment the main phase ends; postPhaseHours is not added.
    /// </summary>
    public long postPhaseStartTimestamp
    {
		get
		{
			if (postStartTimestamp < 0L)
			{
				postStartTimestamp = DBTimeHelper.ConvertToTimestamp(end);
			}

			return postStartTimestamp;
		}
	}

	public TimeSpan TimeElapsed
	{
		get
		{
			if (state != ScheduleState.MainPhase)
			{
				return TimeSpan.Zero;
			}

			// end - start - remaining equals now - start: start 12:00, end 18:00 and now 13:30
			// give 6h - 4.5h = 1.5h.
			return end - start - timeRemaining;
		}
	}

    public bool UserMeetsLevelRequirements()
    {
        // Needs a current user; unlike the list filter, there is no fallback to level 1.
        int playerLevel = BlitzHelper.currentUser.GetLevel();
        // A limit of zero or less (the default -1) is no limit, as in the filter in
        // GetSchedulablesForDateRange.
        if ((minPlayerLevel <= 0 || playerLevel >= minPlayerLevel) && (maxPlayerLevel <= 0 || playerLevel <= maxPlayerLevel))
            return true;
        return false;
    }

	public bool isDateWithin(DateTime dateTime)
	{
		var startPre = start.AddHours(-prePhaseHours);
		var endPost = end.AddHours(postPhaseHours);
		// The window runs from start minus prePhaseHours to end plus postPhaseHours.
		return GameUtil.isDateWithin(dateTime, startPre, endPost);
	}

	public string iconText
	{
		get
		{
			// In the main phase, the {timeRemaining} placeholder is filled with remaining time cut
			// to whole seconds; the pre and post texts exist only if PostRuntimeFill localized
			// them.
			switch (state)
			{
				case ScheduleState.PrePhase:
					return localizedHudBefore;
				case ScheduleState.MainPhase:
					return hudDuring != null ? hudDuring.Replace("{timeRemaining}", TimeStringConverter.SecToString((int) timeRemaining.TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters)) : null;
				case ScheduleState.PostPhase:
					return localizedHudAfter;
				default:
					return null;
			}
		}
	}

	public int StoryId
	{
		get
		{
			// Future and Ended fall back to the main storyId.
			switch (state)
			{
				case ScheduleState.PrePhase:
					return prePhaseStoryId;
				case ScheduleState.MainPhase:
					return storyId;
				case ScheduleState.PostPhase:
					return postPhaseStoryId;
				default:
					return storyId;
			}
		} 
	}

	public string DescSuffix
	{
		get 
		{
			// Future and Ended give an empty suffix, the same as the main phase.
			switch (state)
			{
				case ScheduleState.PrePhase:
					return "_Pre";
				case ScheduleState.MainPhase:
					return string.Empty;
				case ScheduleState.PostPhase:
					return "_Post";
				default:
					return string.Empty;
			}
		}
	}

	public override void PostRuntimeFill()
	{
		if (showsHudBadge == 1)
		{
			this.localizedHudBefore = LocUtil.Localize(this.hudBefore);
			this.localizedHudAfter = LocUtil.Localize(this.hudAfter);
		}
	}
}

public class EventTypeConverter : JsonConverter
{
	//
	// Converts the string returned by the endpoint to an EventType enum.
	//
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(GSSchedule.EventType);
	}

	/// <summary>
	/// Enum.Parse is case-sensitive and also accepts numeric strings; any failure, including a null
	/// token value, logs a warning and yields Invalid.
	/// </summary>
	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		try
		{
			GSSchedule.EventType enumVal = (GSSchedule.EventType)Enum.Parse(typeof(GSSchedule.EventType), reader.Value.ToString());
			return enumVal;
		}
		catch
		{
			Debug.LogWarningFormat("Unable to convert EventType {0} while deserializing GSSchedule", reader.Value);
			return GSSchedule.EventType.Invalid;
		}
	}

	/// <summary>
	/// A value that is not an EventType writes an empty string instead of throwing.
	/// </summary>
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		try
		{
			GSSchedule.EventType enumVal = (GSSchedule.EventType)value;
			writer.WriteValue(enumVal.ToString());
		}
		catch
		{
			writer.WriteValue(string.Empty);
		}
	}
}
