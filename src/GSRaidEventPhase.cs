/*
 * Every phase lookup rests on ByEventID, which gathers an event's phases and orders them by their
 * goal's required count. PhaseIndexFromProgress then picks the first phase whose required count
 * the progress has not reached. The public methods wrap it to give the current phase, the next
 * one, or whether the current one is the last. Each call rescans the loaded data, so nothing goes
 * stale but nothing is cached.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

// One phase of a raid event's titan. A phase lasts until the event's progress reaches the
// required count of its progression goal; the phases follow each other in that order.
[System.Serializable]
public class GSRaidEventPhase : GSStaticData<GSRaidEventPhase>
{
	public enum TitanPhase
	{
		Invalid = 0,
		Dormant,
		Passive,
		Awoken,
		Enraged,
	}

	public enum PhaseDriver
	{
		Damage = 0,
		Time,
	}

	[JsonProperty("eventID")]
	public string EventID;

	[JsonProperty("phase")]
	public TitanPhase Phase;

	[JsonProperty("battleID")]
	public int BattleID;

	[JsonProperty("progressionEventGoalID")]
	public string ProgressionEventGoalID;

	[JsonIgnore]
	public GSProgressionEventGoal ProgressionEventGoal
	{
		// Null when the goal id is not among the loaded goals.
		get { return GSProgressionEventGoal.IDExists(ProgressionEventGoalID) ? GSProgressionEventGoal.ByID(ProgressionEventGoalID) : null; }
	}

	private int RequiredCount
	{
		get
		{
			GSProgressionEventGoal goal = ProgressionEventGoal;
			// A phase without a goal counts as needing 0 and so sorts first.
			return goal != null ? goal.requiredCount : 0;
		}
	}

	public static List<GSRaidEventPhase> ByEventID(string eventID)
	{
		List<GSRaidEventPhase> phases = new List<GSRaidEventPhase>();
		if (data != null)
		{
			foreach (GSRaidEventPhase phase in data.Values)
			{
				if (phase.EventID == eventID)
				{
					phases.Add(phase);
				}
			}
		}

		phases.Sort((x, y) => x.RequiredCount.CompareTo(y.RequiredCount));
		return phases;
	}

	private static int PhaseIndexFromProgress(List<GSRaidEventPhase> phases, long progress)
	{
		for (int i = 0; i < phases.Count; i++)
		{
			// With required counts 100, 300 and 600, progress 250 gives index 1; progress 100 also
			// gives 1, since reaching a count ends that phase.
			if (progress < phases[i].RequiredCount)
			{
				return i;
			}
		}

		// Progress at or past the last count stays in the last phase; with no phases this is -1,
		// which every caller avoids by checking Count first.
		return phases.Count - 1;
	}

	public static GSRaidEventPhase GetPhaseFromProgress(string eventID, long progress)
	{
		List<GSRaidEventPhase> phases = ByEventID(eventID);
		return phases.Count > 0 ? phases[PhaseIndexFromProgress(phases, progress)] : null;
	}

	// Null when the current phase is the last.
	public static GSRaidEventPhase GetNextPhaseFromProgress(string eventID, long progress)
	{
		List<GSRaidEventPhase> phases = ByEventID(eventID);
		if (phases.Count == 0)
		{
			return null;
		}

		int next = PhaseIndexFromProgress(phases, progress) + 1;
		return next < phases.Count ? phases[next] : null;
	}

	public static bool IsFinalPhaseFromProgress(string eventID, long progress)
	{
		List<GSRaidEventPhase> phases = ByEventID(eventID);
		return phases.Count > 0 && PhaseIndexFromProgress(phases, progress) == phases.Count - 1;
	}
}
