/*
 * Holds one event's progress as it arrives from the server as JSON. It carries personal and shared
 * counters, a daily action allowance with its derived remaining count, and the ids of goals
 * already collected, which only the two methods here read or change.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class ProgressionEventDailyActions
{
	[JsonProperty("maxDailyActions")]
	public int MaxDailyActions;

	[JsonProperty("actionsUsed")]
	public int ActionsUsed;

	[JsonProperty("resetTimestamp")]
	public long ResetTimestamp;

	[JsonIgnore]
	public int RemainingActions
	{
		// Clamped at 0, so 5 actions used of 3 allowed gives 0, not -2.
		get { return System.Math.Max(0, MaxDailyActions - ActionsUsed); }
	}

	[JsonIgnore]
	public bool HasActionsRemaining
	{
		get { return RemainingActions > 0; }
	}
}

// The player's progress in one progression event, as the server keeps it.
public class ProgressionEventProgress
{
	public string eventID;

	[JsonProperty("personalProgress")]
	public long PersonalProgress;

	[JsonProperty("sharedProgress")]
	public int SharedProgress;

	[JsonProperty("dailyActions")]
	public ProgressionEventDailyActions DailyActions = new ProgressionEventDailyActions();

	/// <summary>
	/// Private, but JsonProperty still lets Newtonsoft fill it. A JSON null can leave it null, and
	/// both methods handle that.
	/// </summary>
	[JsonProperty("collectedGoals")]
	private List<string> m_CollectedGoals = new List<string>();

	public bool IsGoalCollected(string goalID)
	{
		return m_CollectedGoals != null && m_CollectedGoals.Contains(goalID);
	}

	public void MarkGoalAsCollected(string goalID)
	{
		if (m_CollectedGoals == null)
		{
			m_CollectedGoals = new List<string>();
		}

		// Marking the same goal twice keeps a single entry.
		if (!m_CollectedGoals.Contains(goalID))
		{
			m_CollectedGoals.Add(goalID);
		}
	}
}
