using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using Newtonsoft.Json.Linq;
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

        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        long had = player.eventProgress.TryGetValue("pe_harvest", out GameServer.EventProgressRecord rec) ? rec.personal : 0;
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
        long progress = over.allProgressionEventProgress["pe_harvest"].PersonalProgress - had;
        Assert.True(progress >= 30 && progress < 60);

        ServerManager.Instance.SendMSG_eventCollectProgressionReward(harvest.id, "harvest_p1", r => reward = r);
        Assert.True(game.RunUntil(() => reward != null));
        Assert.True(reward.success);
        Assert.Contains(reward.itemsAdded, i => i.itemID == subMenu_HeroPicker.WHITE_DICE_ID && i.quantity == 2);
        Assert.True(reward.progressionEventProgress.IsGoalCollected("harvest_p1"));

        Assert.Equal(new[] { "harvest_p1" }, player.eventProgress["pe_harvest"].collectedGoals);
        Assert.Equal(2, player.items[subMenu_HeroPicker.WHITE_DICE_ID]);
        Assert.Equal(1, player.items[subMenu_HeroPicker.GOLD_DICE_ID]);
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
        BlitzPlayerPrefs.SetString("DiceLeave", "");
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

        // Closing the map the first time with a rolled hero shows the tooltip that tells so, and the team
        // select still closes all the way: the hero leaves the slot, the hero windows hide over the village.
        VillageManager.Instance.CloseAllMenus();
        Assert.True(game.RunUntil(() => map == null, 10));
        Assert.Equal("TRUE", BlitzPlayerPrefs.GetString("DiceLeave"));
        Assert.Equal(subMenu_HeroPicker.INVALID_ID, map.heroPicker.GetSelectedUnits()[0]);
        Assert.False(VillageManager.Instance.m_MapHeroWindows.gameObject.activeSelf);
        Tooltip.Get().CloseTooltip();
    }
    // Two won battles while the bounty runs add their defeated enemies to the player's kills, which the
    // answers carry into the bounty menu; the goal reached (5 kills) is collected from the menu's tooltip,
    // once: a second collect is refused.
    [Fact]
    public void Won_battles_raise_the_bounty_kills_and_its_goal_is_collected_once()
    {
        Assert.True(game.ToVillage());
        game.RunUntil(() => false, GSProperties.ByIdAsInt("minMessageBlockTime"));
        BountyEvent bounty = BountyEvent.currentEvent;
        int before = bounty.kills;
        for (int battle = 0; battle < 2; battle++)
        {
            ServerObj_Response start = null, over = null;
            ServerManager.Instance.SendMSG_battleStart(1, BlitzHelper.currentUser.units.Keys.ToList(), r => start = r);
            Assert.True(game.RunUntil(() => start != null));
            BattleInitData.battleOverKey = start.battleOverKey;
            var enemies = Enumerable.Range(0, 3).Select(i => new GameObject("enemy").AddComponent<BattleCharacter>()).ToList();
            enemies.ForEach(e => e.character = new Character { battleEnemyID = "enemy" });
            ServerManager.Instance.SendMSG_battleOver(true, new FriendshipObj[0], null, enemies, 1, r => over = r);
            Assert.True(game.RunUntil(() => over != null));
        }
        Assert.Equal(before + 6, bounty.kills);

        bounty.BadgeClicked();
        menu_EventBounty menu = null;
        Assert.True(game.RunUntil(() => (menu = VillageManager.TryGetMenu<menu_EventBounty>()) != null && menu.isActiveAndEnabled, 10));
        Assert.Equal("x" + bounty.kills, menu.GetComponentsInChildren<UnityEngine.UI.Text>().First(t => t.name == "m_CollectedBountyText").text);
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        menu.ButtonDismissTooltip();
        Assert.True(game.RunUntil(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence), 10));
        Assert.True(BlitzHelper.currentUser.GetBountyEventGoalProgress(bounty.id, "wolves_1").IsGoalRewardCollected());
        Assert.Contains("wolves_1", player.bountyCollected[bounty.id]);

        ServerObj_Response again = null;
        ServerManager.Instance.SendMSG_eventCollectBountyEventGoalRewards(bounty.id, "wolves_1", r => again = r);
        Assert.True(game.RunUntil(() => again != null));
        Assert.False(again.success);
        CloseErrorPopup();
        VillageManager.Instance.CloseAllMenus();
        LetTheMessageWindowPass();
    }
    // Two players in one guild: the mate's team for the titan's next phase is kept by the server; once the
    // titan reaches that phase (the first battle's damage), the player's raid battle takes his own heroes
    // and the mate's team (as the fight menu passes them to BattleStart), spends a raid ticket and no
    // stamina, and its end keeps the titan's damage, which the mate sees. A hero of nobody's team is refused.
    [Fact]
    public void A_raid_battle_beside_a_guild_mates_team_spends_a_ticket_and_keeps_the_damage()
    {
        Assert.True(game.ToVillage());
        game.RunUntil(() => false, GSProperties.ByIdAsInt("minMessageBlockTime"));
        var mate = new ServerClient();
        JObject created = mate.Send(new JObject { ["cmd"] = "user.create" });
        JObject login = mate.Send(new JObject { ["cmd"] = "user.login", ["userID"] = created["userID"], ["pass"] = created["pass"] });
        int guildID = (int)mate.Send(new JObject { ["cmd"] = "guild.create", ["name"] = "Titanfolk", ["titanID"] = 295 })["guildInfo"]["guildID"];
        int[] mateUnits = ((JObject)login["userData"]["units"]).Properties().Select(p => int.Parse(p.Name)).ToArray();
        RaidEvent raid = RaidEvent.currentEvent;
        ServerObj_Response joined = null;
        Singleton<GuildManager>.Instance.GuildJoinOpen(guildID, r => joined = r);
        Assert.True(game.RunUntil(() => joined != null) && joined.success);

        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        player.items[raid.DailyActionItemID] = 2;
        BlitzHelper.currentUser.items[raid.DailyActionItemID] = 2;
        string next = GSRaidEventPhase.ByEventID(raid.id).First(p => p.Phase > raid.GetCurrentPhase().Phase).Phase.ToString();
        Assert.True((bool)mate.Send(new JObject { ["cmd"] = "raidevent.updateUserTeam", ["eventID"] = raid.id, ["phase"] = next, ["unitIDs"] = new JArray(mateUnits) })["success"]);
        List<int> own = BlitzHelper.currentUser.units.Keys.Take(2).ToList();
        Assert.NotNull(RaidBattle(raid, own, 300));
        ProgressionEventProgress titan = null;
        ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(raid.GetLinkedProgressionEventID(), p => titan = p);
        Assert.True(game.RunUntil(() => titan != null));
        Assert.Equal(next, raid.GetCurrentPhase().Phase.ToString());

        RaidEventData data = null;
        Singleton<RaidEventManager>.Instance.GetEventData(raid.id, d => data = d);
        Assert.True(game.RunUntil(() => data != null));
        Character[] allies = data.GetNextAvailableTeam((GSRaidEventPhase.TitanPhase)System.Enum.Parse(typeof(GSRaidEventPhase.TitanPhase), next)).Select(u => u.ToCharacter()).ToArray();
        Assert.Equal(mateUnits.OrderBy(u => u), allies.Select(c => c.unitID).OrderBy(u => u));
        long progress = player.eventProgress[raid.GetLinkedProgressionEventID()].personal;
        int stamina = player.stamina[1].amountUsed;
        Assert.Null(RaidBattle(raid, own.Concat(new[] { 1 }).ToList(), 0));
        CloseErrorPopup();
        ServerObj_Response over = RaidBattle(raid, own.Concat(allies.Select(c => c.unitID)).ToList(), 250);
        Assert.Equal(0, player.items[raid.DailyActionItemID]);
        Assert.Equal(0, BlitzHelper.currentUser.items[raid.DailyActionItemID]);
        Assert.Equal(stamina, player.stamina[1].amountUsed);
        Assert.Equal(progress + 250, player.eventProgress[raid.GetLinkedProgressionEventID()].personal);
        Assert.True(over.raidEventData[raid.id].GuildRank > 0);
        JObject seen = mate.Send(new JObject { ["cmd"] = "event.getProgressForEvent", ["eventID"] = raid.GetLinkedProgressionEventID() });
        Assert.True((long)seen["progressionEventProgress"]["sharedProgress"] >= progress + 250);

        ServerObj_Response left = null;
        Singleton<GuildManager>.Instance.Leave(r => left = r);
        Assert.True(game.RunUntil(() => left != null));
        BlitzHelper.currentUser.guild = null;
        game.Server.Store.State.guilds.Remove(guildID);
        game.Server.Store.State.players.Remove((int)created["userID"]);
        LetTheMessageWindowPass();
    }

    // ServerManager counts its messages over the last minMessageBlockTime of the clock, which the frames run
    // well ahead of: the next tests start with these messages out of that window. No frames run meanwhile, so the
    // game's own timers stand where they would on any machine.
    void LetTheMessageWindowPass()
    {
        System.Threading.Thread.Sleep(System.TimeSpan.FromSeconds(GSProperties.ByIdAsInt("minMessageBlockTime")));
    }

    // The server's refusal, shown by ServerManager in its error popup, closed.
    void CloseErrorPopup()
    {
        GenericPopup popup = null;
        Assert.True(game.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<GenericPopup>()) != null, 5));
        popup.Close();
    }

    // The raid phase's battle opened by the server for these heroes and ended with this much damage to the
    // titan, as the raid's battle screen reports it (always a win); null when the server refuses the start.
    ServerObj_Response RaidBattle(RaidEvent raid, List<int> unitIDs, float damage)
    {
        ServerObj_Response start = null, over = null;
        GameMode mode = BattleInitData.gameMode;
        BattleInitData.gameMode = GameMode.RaidEvent;
        BattleInitData.eventID = raid.id;
        BattleStart.BattleStartAuthentication(raid.GetCurrentPhase().BattleID, unitIDs, r => start = r);
        Assert.True(game.RunUntil(() => start != null));
        if (!start.success)
            return null;
        ServerManager.Instance.SendMSG_battleOver(true, new FriendshipObj[0], null, new List<BattleCharacter>(), 1, r => over = r, damage);
        Assert.True(game.RunUntil(() => over != null));
        BattleInitData.gameMode = mode;
        return over;
    }

    // A raid battle's answer carries the raid's progress: the player's cache, which the result screen and the
    // raid menu read, holds the server's total and the player's points after the battle.
    [Fact]
    public void A_raid_battles_answer_brings_the_raids_progress_to_the_player()
    {
        Assert.True(game.ToVillage());
        game.RunUntil(() => false, GSProperties.ByIdAsInt("minMessageBlockTime"));
        RaidEvent raid = RaidEvent.currentEvent;
        string id = raid.GetLinkedProgressionEventID();
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        player.items[raid.DailyActionItemID] = 1;
        Assert.NotNull(RaidBattle(raid, BlitzHelper.currentUser.units.Keys.Take(2).ToList(), 40));
        Assert.Equal(game.Server.Store.Players.Sum(p => p.eventProgress.TryGetValue(id, out var r) ? r.personal : 0), raid.GetCurrentProgress());
        Assert.Equal(player.eventProgress[id].personal, raid.GetCurrentProgressionEventProgress().PersonalProgress);
        LetTheMessageWindowPass();
    }

    // A side quest sent off with a hero and sped up by a player whose crowns reach the cost the button
    // checks (rounded down) but not the server's (rounded up): the server's refusal leaves the menu usable.
    [Fact]
    public void A_refused_side_quest_speed_up_leaves_the_menu_usable()
    {
        Assert.True(game.ToVillage());
        LetTheMessageWindowPass();
        VillageManager.Instance.ButtonQuests();
        var menu = VillageManager.Instance.GetMenu<menu_SideQuests>();
        Assert.True(game.RunUntil(() => menu.isActiveAndEnabled && menu.GetComponentInChildren<SideQuestFrame>() != null, 10));
        menu.GetComponentInChildren<SideQuestFrame>().PickQuestClicked();
        SideQuestListItem item = null;
        Assert.True(game.RunUntil(() => (item = menu.GetComponentsInChildren<SideQuestListItem>().FirstOrDefault(i => i.currentSideQuest.reqs.Count == 0)) != null, 10));
        item.button.Press();
        var team = menu.GetComponentInChildren<submenu_sideQuestTeamSelect>();
        team.GetComponentInChildren<MapHeroPanel>().GetComponentsInChildren<Core.UI.ButtonBehaviour>().First(b => b.name == "m_InfoButton").FakePress();
        team.FightButtonClicked();
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        Assert.True(game.RunUntil(() => player.sideQuests.Count == 1 && menu.GetComponentsInChildren<SideQuestFrame>().Any(f => f.currentUserSideQuest != null), 10));

        // Seconds on, the cost is short of a whole number on both clocks (the game's a second behind the server's).
        System.Threading.Thread.Sleep(3000);
        game.RunUntil(() => false, 0.1);
        long had = player.currency[(int)LocalUser.CurrencyEnum.crowns], crowns = (long)SideQuestManager.sideQuestHurryCost(player.sideQuests[0].endTS - GameServer.PlayerStore.Now());
        player.currency[(int)LocalUser.CurrencyEnum.crowns] = BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.crowns] = crowns;
        SideQuestFrame frame = menu.GetComponentsInChildren<SideQuestFrame>().First(f => f.currentUserSideQuest != null);
        frame.SpeedUpClicked();
        CloseErrorPopup();
        Assert.True(game.RunUntil(() => !LoadingManager.Instance.IsLoading(), 10));
        Assert.Equal(0, player.sideQuests[0].complete);
        Assert.Equal(crowns, player.currency[(int)LocalUser.CurrencyEnum.crowns]);

        // Given the server's cost on top of the crowns held before, it is sped up: the hero is free again, the crowns as they were.
        player.currency[(int)LocalUser.CurrencyEnum.crowns] = BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.crowns] = had + crowns + 1;
        frame.SpeedUpClicked();
        Assert.True(game.RunUntil(() => player.sideQuests[0].complete == 1 && !LoadingManager.Instance.IsLoading(), 10));
        Assert.Equal(had, player.currency[(int)LocalUser.CurrencyEnum.crowns]);
        menu.CloseMenu();
        LetTheMessageWindowPass();
    }

    // A schedule that sets only a minimum level (the maximum left at -1, no limit) lets a player above it
    // in: the progression menu shows the event's own description, not the low-level one.
    [Fact]
    public void A_schedule_with_only_a_minimum_level_lets_the_player_in()
    {
        Assert.True(game.ToVillage());
        ProgressionEvent harvest = ProgressionEvent.currentEvent;
        int max = harvest.schedule.maxPlayerLevel;
        harvest.schedule.maxPlayerLevel = -1;
        harvest.BadgeClicked();
        menu_EventProgression menu = null;
        Assert.True(game.RunUntil(() => (menu = VillageManager.TryGetMenu<menu_EventProgression>()) != null && menu.isActiveAndEnabled, 10));
        string desc = menu.GetComponentsInChildren<UnityEngine.UI.Text>().First(t => t.name == "m_Desc").text;
        harvest.schedule.maxPlayerLevel = max;
        VillageManager.Instance.CloseAllMenus();
        Assert.Equal(harvest.Desc, desc);
    }

    // A leaderboard reward's collect that the server refuses (here: the board is not over) brings the
    // menu's buttons back: the claim can be sent again, and the leaderboard opens.
    [Fact]
    public void A_refused_leaderboard_reward_collect_leaves_the_rewards_menu_usable()
    {
        Assert.True(game.ToVillage());
        LetTheMessageWindowPass();
        ProgressionEvent harvest = ProgressionEvent.currentEvent;
        LeaderboardEvent board = GSSchedule.GetSchedulableByItem<LeaderboardEvent>("lb_harvest");
        var ranked = Newtonsoft.Json.JsonConvert.DeserializeObject<LeaderboardRanking>("{\"isRanked\": true, \"rank\": 1, \"points\": 30}");
        var menu = VillageManager.Instance.OpenMenu<Menu_LeaderboardEventRewards>(VillageManager.MenuType.Menu_EventLeaderboardRewards,
            m => m.Setup(harvest, board, ranked, new LeaderboardRanking()));
        Assert.True(game.RunUntil(() => menu.isActiveAndEnabled, 10));
        for (int tap = 0; tap < 2; tap++)
        {
            Assert.True(GameRun.Press(menu.transform, "m_CollectRewardsButton"));
            CloseErrorPopup();
        }
        Assert.True(GameRun.Press(menu.transform, "m_ViewLeaderboardsButton"));
        Assert.True(game.RunUntil(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_EventLeaderboard), 10));
        VillageManager.Instance.CloseAllMenus();
        LetTheMessageWindowPass();
    }
}
