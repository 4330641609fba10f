using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using Xunit;

[Collection("game")]
public class EventTests
{
    readonly GameRun game;

    public EventTests(GameRun game)
    {
        this.game = game;
    }

    // The progression event of the login's schedule is current; a battle won during it adds its
    // points (EnemiesKilled: 10 an enemy) to the player's progress; the goal then reached (20
    // points: the dice pack) gives the pack's dice.
    [Fact]
    public void Won_battle_adds_event_progress_and_the_goal_reached_gives_its_reward()
    {
        game.ToVillage();
        Assert.NotNull(BlitzHelper.currentUser);
        // ServerManager refuses more than maxMessagesInABlock messages in minMessageBlockTime (10 s): the
        // earlier tests' messages leave that window first.
        game.RunUntil(() => false, GSProperties.ByIdAsInt("minMessageBlockTime"));
        ProgressionEvent harvest = ProgressionEvent.currentEvent;
        Assert.Equal("pe_harvest", harvest.id);

        ServerObj_Response start = null, over = null, reward = null;
        ServerManager.Instance.SendMSG_battleStart(1, BlitzHelper.currentUser.units.Keys.ToList(), r => start = r);
        Assert.True(game.RunUntil(() => start != null));
        BattleInitData.battleOverKey = start.battleOverKey;
        var enemies = new List<BattleCharacter>();
        for (int i = 0; i < 3; i++)
        {
            BattleCharacter enemy = new GameObject("enemy").AddComponent<BattleCharacter>();
            enemy.character = new Character { battleEnemyID = "enemy" + i };
            enemies.Add(enemy);
        }
        ServerManager.Instance.SendMSG_battleOver(true, new FriendshipObj[0], null, enemies, 1, r => over = r);
        Assert.True(game.RunUntil(() => over != null));
        long progress = over.allProgressionEventProgress["pe_harvest"].PersonalProgress;
        Assert.True(progress >= 30 && progress < 60);

        ServerManager.Instance.SendMSG_eventCollectProgressionReward(harvest.id, "harvest_p1", r => reward = r);
        Assert.True(game.RunUntil(() => reward != null));
        Assert.True(reward.success);
        Assert.Contains(reward.itemsAdded, i => i.itemID == 501 && i.quantity == 2);
        Assert.True(reward.progressionEventProgress.IsGoalCollected("harvest_p1"));

        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        Assert.Equal(new[] { "harvest_p1" }, player.eventProgress["pe_harvest"].collectedGoals);
        Assert.Equal(2, player.items[501]);
        Assert.Equal(1, player.items[502]);
        // The event menus the village opened by itself on entering (first time of the day) are closed.
        VillageManager.TryGetMenu<menu_EventProgression>()?.CloseMenu();
        VillageManager.TryGetMenu<menu_EventRaid>()?.CloseMenu();
    }

    // A die of the running dice event, tapped in the map's team select, is rolled on the server: the die is
    // spent there and the hero it rolled stands in the slot the tap filled.
    [Fact]
    public void A_die_tapped_in_the_team_select_rolls_a_hero_into_the_team()
    {
        Assert.True(game.ToVillage());
        game.RunUntil(() => false, GSProperties.ByIdAsInt("minMessageBlockTime"));
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        int gold = subMenu_HeroPicker.GOLD_DICE_ID;
        player.items[gold] = 1;
        BlitzHelper.currentUser.items[gold] = 1;
        menu_Map map = null;
        Assert.True(game.RunUntil(() =>
        {
            map = VillageManager.Instance.GetMenu<menu_Map>();
            if (map == null || !map.isActiveAndEnabled)
                VillageManager.Instance.ButtonMap();
            else if (!map.heroPicker.isActiveAndEnabled && map.GetBattleID() > 0 && !IntroTutorialManager.isTutorial)
                map.ButtonOpenHeroPicker();
            return map != null && map.isActiveAndEnabled && map.heroPicker.isActiveAndEnabled;
        }, 60));
        for (int slot = 0; slot < 4; slot++)
            map.heroPicker.ButtonClearSlot(slot);

        MapHeroPanel die = map.heroPicker.GetComponentsInChildren<MapHeroPanel>().First(p => p.GetItemID() == gold);
        die.GetComponentsInChildren<Core.UI.ButtonBehaviour>().First(b => b.name == "m_InfoButton").FakePress();
        Assert.True(game.RunUntil(() => player.rolledHeroes.ContainsKey(0) && map.heroPicker.GetSelectedUnits()[0] > 0, 10));
        Assert.Equal(0, player.items[gold]);
        Assert.Equal(player.rolledHeroes[0][0], map.heroPicker.GetSelectedUnits()[0]);
        VillageManager.Instance.CloseAllMenus();
    }
}
