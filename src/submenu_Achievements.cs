/*
 * Achievements variant of the daily goals menu: its hooks do nothing, and its quest list is the
 * visible achievements from QuestManager.
 */
using System.Collections.Generic;

public class submenu_Achievements : submenu_DailyGoalsBase
{
    protected override void OnRewardsCollected()
    {
    }

    protected override void OnSetup()
    {
    }

    protected override void OnQuestsRefreshed()
    {
    }

    protected override void OnKeyQuestRefresh()
    {
    }

    protected override IEnumerable<ActiveQuest> GetVisibleQuests()
    {
        return QuestManager.Instance.GetVisibleAchievements();
    }
}
