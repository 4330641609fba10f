/*
 * Wraps a static leaderboard event row together with the schedule that drives it, and implements
 * the schedulable members by forwarding to the base event's fields. FromStatic copies the static
 * row into a new LeaderboardEvent through a JSON round trip and then attaches the schedule. Two
 * static maps hold points per user and per guild for each event ID. UpdateEntries merges server
 * responses into these maps, and the point getters read from them, returning 0 for anything not
 * yet received.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardEvent : GSLeaderboardEvent, ISchedulable
{
	static Dictionary<string, Dictionary<int, long>> s_UserLeaderboardEntries = new Dictionary<string, Dictionary<int, long>>();
	static Dictionary<string, Dictionary<int, long>> s_GuildLeaderboardEntries = new Dictionary<string, Dictionary<int, long>>();

	public GSSchedule schedule { get; set; }

	#region Properties

	string ISchedulable.Title { get { return Title; } }
	string ISchedulable.Desc { get { return Desc; } }
	string ISchedulable.ActionButtonImage { get { return ActionButtonImage; } }
	string ISchedulable.InfoTooltipID { get { return InfoTooltipID; } }
	string ISchedulable.RulesTitleText { get { return RulesTitleText; } }
	string ISchedulable.RulesTooltipHeaderText { get { return RulesTooltipHeaderText; } }
	string ISchedulable.RulesTooltipInfoText { get { return RulesTooltipInfoText; } }

	/// <summary>
	/// Gets the current leaderboard event.
	/// </summary>
	/// <value>The current event.</value>
	public static GSLeaderboardEvent currentEvent
	{
		// Resolved through GSSchedule on every access, so each Current point getter looks it up
		// twice.
		get { return GSSchedule.GetPhase<LeaderboardEvent>( ScheduleState.MainPhase ); }
	}

	#endregion

	#region Creation

	public static GSLeaderboardEvent FromStatic(string id, GSSchedule schedule)
	{
		GSLeaderboardEvent staticEvent = GSStaticData<GSLeaderboardEvent>.ByID(id);
		// Serializing and then deserializing produces a separate LeaderboardEvent from the
		// serialized fields, so setting schedule leaves the static row unchanged.
		string serialized = Newtonsoft.Json.JsonConvert.SerializeObject(staticEvent);
		LeaderboardEvent leaderboardEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<LeaderboardEvent>(serialized);
		leaderboardEvent.schedule = schedule;
		return leaderboardEvent;
	}

    #endregion
    #region Schedule Callbacks

    /// <summary>
    /// Gets a value indicating whether this <see cref="LeaderboardEvent"/> has been seen today.
    /// </summary>
    public bool SeenToday
    {
        get
        {
            // Reads the timestamp that MarkSeen stored under a key built from the event id; the
            // default of 0 means it was never marked. Example: marked at time T, a read at T plus
            // 3600 seconds gives true, while a read at T plus a full day gives false.
            int lastSeen = BlitzPlayerPrefs.GetInt("LeaderboardEvent seen" + id, 0);
            return DBTimeHelper.GetCurrentDBTimestamp() - lastSeen < DateUtil.SECONDS_DAY;
        }
    }

    public void MarkSeen()
    {
        // The database timestamp is cast to int to fit the int preference.
        BlitzPlayerPrefs.SetInt("LeaderboardEvent seen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
    }

    public void BadgeClicked()
    {
        switch (schedule.state)
        {
            case ScheduleState.PrePhase: break;
            case ScheduleState.MainPhase: break;
            case ScheduleState.PostPhase: break;
        }
    }

    public bool BadgeVisible()
    {
        // The badge shows only when showsHudBadge is exactly 1.
        return schedule.showsHudBadge == 1;
    }

    public void UpdateNotifications()
    {
    }

    #endregion

    #region Leaderboard Entries

    public static void UpdateEntries(string eventID, ServerObjects.ServerObj_Response response)
    {
        // Points are merged, not replaced. Each listed user's points overwrite the stored value,
        // users missing from the response keep theirs, and a null or empty list changes nothing
        // for that event. Guild entries follow the same rules.
        if( response.users != null && response.users.Count > 0 )
		{
			Dictionary<int, long> userEntries = null;
			if( !s_UserLeaderboardEntries.TryGetValue( eventID, out userEntries ) )
			{
				userEntries = new Dictionary<int, long>();
				s_UserLeaderboardEntries[eventID] = userEntries;
			}

			foreach( ServerObjects.LeaderboardUser entry in response.users )
			{ userEntries[ entry.userID ] = entry.points; }
		}

		if( response.guilds != null && response.guilds.Count > 0 )
		{
			Dictionary<int, long> guildEntries = null;
			if( !s_GuildLeaderboardEntries.TryGetValue( eventID, out guildEntries ) )
			{
				guildEntries = new Dictionary<int, long>();
				s_GuildLeaderboardEntries[eventID] = guildEntries;
			}
			
			foreach( ServerObjects.LeaderboardGuild entry in response.guilds )
			{ guildEntries[ entry.guildID ] = entry.points; }
		}
    }

	public static long GetCurrentEventPointsForUser( int userID )
	{
		if( currentEvent != null )
		{ return GetEventPointsForUser( currentEvent.id, userID ); }

		return 0;
	}

	public static long GetEventPointsForUser( string eventID, int userID )
	{
		Dictionary<int, long> eventEntries = null;
		if( s_UserLeaderboardEntries.TryGetValue( eventID, out eventEntries ) )
		{
			long points = 0;
			// TryGetValue leaves points at 0 when the user has no entry, so unknown events and
			// unknown users both give 0.
			eventEntries.TryGetValue( userID, out points );
			return points;
		}

		return 0;
	}

	public static long GetCurrentEventPointsForGuild( int guildID )
	{
		if( currentEvent != null )
		{ return GetEventPointsForGuild( currentEvent.id, guildID ); }

		return 0;
	}
	
	public static long GetEventPointsForGuild( string eventID, int guildID )
	{
		Dictionary<int, long> eventEntries = null;
		if( s_GuildLeaderboardEntries.TryGetValue( eventID, out eventEntries ) )
		{
			long points = 0;
			eventEntries.TryGetValue( guildID, out points );
			return points;
		}
		
		return 0;
	}

    #endregion

    public void CreatePhaseMessage()
    {

    }
}
