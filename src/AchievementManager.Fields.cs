using System.Collections.Generic;

// AchievementManager's fields (the methods are in AchievementManager.cs).
public partial class AchievementManager
{
	// The player's progress by achievement id, and the unfinished ones shown as quests; both null
	// until LoadPlayerAchievementProgress has an answer.
	private Dictionary<string, global::Achievement> m_PlayerAchievementProgress;
	private List<ActiveQuest> m_PlayerActiveAchievementQuests;
	private bool m_LoadingPlayerAchievementProgress;
}
