using DB;

/// <summary>
/// Takes the player to where a daily goal is worked on, by the goal's type (the same places as
/// menu_DailyGoals.GoToQuest); the caller closes its own menu.
/// </summary>
public class DailyGoalGoButtonHandler
{
    public void OnGoButtonClicked(QuestDB.QuestDaily quest)
    {
        if (quest == null)
        {
            return;
        }

        switch ((QuestDB.GoalType) quest.goalType)
        {
            case QuestDB.GoalType.Summon:
                VillageManager.Instance.OpenMenuAsync(VillageManager.MenuType.Menu_HeroSummoner);
                break;

            case QuestDB.GoalType.LevelSkill:
            case QuestDB.GoalType.UseExp:
            case QuestDB.GoalType.LevelPet:
            case QuestDB.GoalType.RankupHero:
                // The hero collection is loaded under the grid, so closing the grid goes back to it.
                VillageManager.Instance.LoadMenuAsync(VillageManager.MenuType.Menu_HeroCollection);
                VillageManager.Instance.OpenMenuAsync<menu_HeroGrid>(VillageManager.MenuType.Menu_HeroGrid, menu => menu.Setup());
                break;

            case QuestDB.GoalType.KillMonsters:
            case QuestDB.GoalType.TypeHunt:
            case QuestDB.GoalType.WinBattle:
            case QuestDB.GoalType.FriendshipCombo:
            case QuestDB.GoalType.DealDamage:
                // Battle types 0 and 1 are map battles, 2 PvP and 3 the draft dungeon.
                if (quest.type == 0 || quest.type == 1)
                {
                    VillageManager.Instance.OpenMenuAsync(VillageManager.MenuType.Menu_Map);
                }
                else if (quest.type == 2)
                {
                    VillageManager.Instance.OpenMenuAsync<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, menu => menu.Setup());
                }
                else if (quest.type == 3)
                {
                    VillageManager.Instance.OpenMenuAsync<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon, menu => menu.Setup());
                }
                break;

            case QuestDB.GoalType.BrawlComplete:
            case QuestDB.GoalType.BrawlChampion:
                VillageManager.Instance.OpenMenuAsync<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, menu => menu.Setup());
                break;
        }
    }
}
