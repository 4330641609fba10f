/// <summary>
/// Provides comparison functions for sorting active daily quests. The tutorial goal always comes
/// first, then completed quests, then higher display priority.
/// </summary>
public class DailyQuestSorting
{
	public static int CompareByPriority(ActiveQuest x, ActiveQuest y)
	{
		DB.QuestDB.QuestDaily questData = x.GetQuestData();
		DB.QuestDB.QuestDaily questData2 = y.GetQuestData();
		// The operands are swapped so that the sort is descending: a quest with priority 5 is
		// placed before one with priority 2.
		return questData2.displayPriority.CompareTo(questData.displayPriority);
	}

	public static int CompareByPriorityAndCompletion(ActiveQuest x, ActiveQuest y)
	{
		if (x.questID == menu_DailyGoalsAndAchievements.TutorialGoalID)
		{
			return (y.questID == menu_DailyGoalsAndAchievements.TutorialGoalID) ? 0 : -1;
		}
		if (y.questID == menu_DailyGoalsAndAchievements.TutorialGoalID)
		{
			return 1;
		}
		if (x.IsComplete() && !y.IsComplete())
		{
			return -1;
		}
		if (y.IsComplete() && !x.IsComplete())
		{
			return 1;
		}
		return CompareByPriority(x, y);
	}
}
