using System.Collections.Generic;

// An event that multiplies the xp of battles and quests while one of its periods runs.
[System.Serializable]
public class GSExpEvent : GSEvent<GSExpEvent>
{
	public float BattleXP = 1f;
	public float QuestXP = 1f;

	public static List<ExpEvent> GetSchedulablesForCurrentDate()
	{
		return GSSchedule.GetSchedulablesForCurrentDate<ExpEvent>();
	}
}
