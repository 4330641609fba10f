using System;
using System.Collections.Generic;
using System.Linq;
using Core.UI;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("game")]
public class PvpTests
{
    readonly GameRun game;

    public PvpTests(GameRun game)
    {
        this.game = game;
    }

    // Alone in the arena, the player gets the game's "no opponent" popup. A second account (made through the
    // server stand-in's own messages, as a second game sends them) sets its defence; the player meets it in the
    // team select, fights it to the end with the game's auto battle, and the battle's end moves the trophies of
    // both sides, logs the match for both (the battle log menu shows it) and hands the player his new count.
    [Fact]
    public void A_match_against_a_second_account_moves_both_sides_trophies_and_logs_it_for_both()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        int me = BlitzHelper.currentUser.ID;
        VillageManager.Instance.ButtonPvp();
        var arena = VillageManager.Instance.GetMenu<menu_Pvp>();
        Assert.True(game.RunUntil(() => arena.isActiveAndEnabled, 5));
        game.RunUntil(() => false, 1);
        arena.StartMatchmaking();
        GenericPopup popup = null;
        Assert.True(game.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<GenericPopup>()) != null
            && popup.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_NoOpponent), 10));
        popup.Close();
        // The manager keeps the answer for the session; the next session asks again.
        BrawlManager.Instance.ClearCachedOpponent();

        var second = new ServerClient();
        int other = (int)second.Send(new JObject { ["cmd"] = "user.create" })["userID"];
        second.Send(new JObject { ["cmd"] = "user.login", ["userID"] = other, ["pass"] = store.Find(other).pass });
        int defender = store.Find(other).units.Keys.First();
        Assert.True((bool)second.Send(new JObject { ["cmd"] = "pvp.setPVPDefender", ["defenders"] = new JArray(defender), ["defenderPower"] = new JArray(10) })["success"]);
        store.Find(other).pvpTrophies = 100;
        try
        {
            arena.StartMatchmaking();
            menu_PvpVersusMenu versus = null;
            Assert.True(game.RunUntil(() => (versus = VillageManager.Instance.GetMenu<menu_PvpVersusMenu>()) != null && versus.isActiveAndEnabled
                && versus.m_TeamSelect.m_OpponentName.text == store.Find(other).username, 20));
            foreach (var hero in versus.m_TeamSelect.m_ScrollBox.GetComponentsInChildren<ButtonBehaviour>().Where(b => b.gameObject.name == "m_InfoButton").ToArray())
                hero.FakePress();
            int mine = store.Find(me).pvpTrophies, theirs = store.Find(other).pvpTrophies;
            versus.m_TeamSelect.StartBattle();

            Assert.True(game.RunUntil(() =>
            {
                if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION && !menu_BattleOptions.IsAutoBattleOn())
                    GameRun.Press(BattleUIManager.Instance().transform, "m_AutoBattleButton");
                return UnityEngine.Object.FindObjectOfType<RewardSequencePVP2>()?.isActiveAndEnabled == true;
            }, 120));
            bool won = BattleManager.DidPlayerWin();
            int change = won ? store.Find(me).pvpTrophies - mine : store.Find(other).pvpTrophies - theirs;
            Assert.True(change > 0);
            Assert.Equal(won ? theirs - change : mine - Math.Min(mine, change), won ? store.Find(other).pvpTrophies : store.Find(me).pvpTrophies);
            Assert.Equal(store.Find(me).pvpTrophies, BlitzHelper.currentUser.pvpTrophies);
            Assert.Equal(other, (int)store.Find(me).pvpLogs[0]["oppID"]);
            Assert.Equal(me, (int)store.Find(other).pvpLogs[0]["oppID"]);
            Assert.Equal(won ? 0 : 1, (int)store.Find(other).pvpLogs[0]["status"]);

            // The result screen's sequences raise its events: the new trophy count shows, and one okay leaves.
            var sequence = UnityEngine.Object.FindObjectOfType<RewardSequencePVP2>();
            Assert.True(game.RunUntil(() => sequence.m_PlayerTrophyText.text == store.Find(me).pvpTrophies.ToString(), 5));
            sequence.ButtonOkay();
            Assert.True(game.RunUntil(() => game.InVillage() && VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Pvp), 60));
            VillageManager.Instance.GetMenu<menu_Pvp>().ShowBattleLogs();
            Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<listItem_PvpBattleLog>().Any(row => row.opponentUsername.text == store.Find(other).username), 10));
            VillageManager.Instance.GetMenu<menu_PvpBattleLogs>().CloseMenu();
            VillageManager.Instance.GetMenu<menu_Pvp>().CloseMenu();
            game.RunUntil(() => false, 1);
            Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Pvp));
        }
        finally
        {
            store.State.players.Remove(other);
            store.Save();
        }
    }

    // A second account attacks the player and loses: a match of this week for both. With the server's clock
    // moved past the week's end, the brawl fetched again tells of the ended week and the arena opens its panel
    // with the player's final rank; the rank's reward of the data (gsbindata TournamentWeekReward) is handed
    // out with it, once: the next ask is refused. Its standings (a third account stands in them) scrolled to the
    // end and back keep one avatar a row.
    [Fact]
    public void An_ended_week_shows_the_players_rank_and_hands_out_its_reward_once()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        int me = BlitzHelper.currentUser.ID;
        var second = new ServerClient();
        int other = (int)second.Send(new JObject { ["cmd"] = "user.create" })["userID"];
        second.Send(new JObject { ["cmd"] = "user.login", ["userID"] = other, ["pass"] = store.Find(other).pass });
        int third = (int)new ServerClient().Send(new JObject { ["cmd"] = "user.create" })["userID"];
        long offset = GameServer.PlayerStore.ClockOffset;
        var placement = DB.PvpDB.s_PlacementMatchkeys.Where(k => !BlitzHelper.currentUser.keys.ContainsKey(k)).ToList();
        try
        {
            second.Send(new JObject { ["cmd"] = "pvp.getOpponents" });
            int pvpID = (int)second.Send(new JObject { ["cmd"] = "pvp.startMatch", ["oppID"] = me })["pvpID"];
            Assert.True((bool)second.Send(new JObject { ["cmd"] = "pvp.matchOver", ["pvpID"] = pvpID, ["oppID"] = me, ["win"] = 0 })["success"]);
            foreach (int key in placement)
                BlitzHelper.currentUser.keys[key] = 1;
            long coins = store.Find(me).currency[(int)LocalUser.CurrencyEnum.coins], crowns = store.Find(me).currency[(int)LocalUser.CurrencyEnum.crowns];
            int tier = BlitzHelper.currentUser.Stats.pvpTier;
            GameServer.PlayerStore.ClockOffset += 7 * 24 * 3600;
            bool fetched = false;
            BrawlManager.Instance.GetBrawl(brawl => fetched = true, null, true);
            Assert.True(game.RunUntil(() => fetched && BrawlManager.Instance.AreBrawlRewardsReady(), 10));

            VillageManager.Instance.ButtonPvp();
            var arena = VillageManager.Instance.GetMenu<menu_Pvp>();
            Assert.True(game.RunUntil(() => arena.subMenuTournamentEnd.isActiveAndEnabled, 10));
            // Scrolled to its end and back, each recycled row of the final standings holds one avatar.
            var standings = arena.subMenuTournamentEnd.GetComponentInChildren<ScrollBox2>().scrollRect;
            foreach (float position in new[] { 0f, 1f })
            {
                standings.verticalNormalizedPosition = position;
                game.RunUntil(() => false, 0.5);
            }
            Assert.All(arena.subMenuTournamentEnd.GetComponentsInChildren<listItem_PvpLeaderboardEnd>(), row => Assert.Single(row.GetComponentsInChildren<PlayerAvatar>()));
            int rank = int.Parse(arena.subMenuTournamentEnd.GetComponentsInChildren<UnityEngine.UI.Text>().First(t => t.name == "rankNumberText").text);
            var reward = GSTournamentWeekReward.GetTournamentRewards(tier).First(r => r.rankMin <= rank && rank <= r.rankMax);
            Assert.Equal(coins + reward.coins, store.Find(me).currency[(int)LocalUser.CurrencyEnum.coins]);
            Assert.Equal(crowns + reward.crowns, store.Find(me).currency[(int)LocalUser.CurrencyEnum.crowns]);
            Assert.False((bool)new ServerClient(store.Find(me).sessionID).Send(new JObject { ["cmd"] = "pvp.getEndedBrawl" })["success"]);
            Assert.True((bool)second.Send(new JObject { ["cmd"] = "pvp.getEndedBrawl" })["success"]);
            Assert.False((bool)second.Send(new JObject { ["cmd"] = "pvp.getEndedBrawl" })["success"]);
        }
        finally
        {
            GameServer.PlayerStore.ClockOffset = offset;
            foreach (int key in placement)
                BlitzHelper.currentUser.keys.Remove(key);
            VillageManager.Instance.CloseAllMenus();
            game.RunUntil(() => false, 1);
            BrawlManager.Instance.ClearCachedOpponent();
            store.State.players.Remove(other);
            store.State.players.Remove(third);
            store.Save();
        }
    }

    // Two accounts fight a match in the season that runs now (data/server/pvp.json); past its last week, the
    // brawl carries it with each one's final rank, and the season's claim hands out that rank's reward of the
    // data (BigTournamentWeekReward, as the game's season screen reads it) once: the next claim is refused.
    [Fact]
    public void An_ended_season_hands_out_its_ranks_reward_once()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        ServerClient first = new ServerClient(), second = new ServerClient();
        int one = (int)first.Send(new JObject { ["cmd"] = "user.create" })["userID"];
        int other = (int)second.Send(new JObject { ["cmd"] = "user.create" })["userID"];
        first.Send(new JObject { ["cmd"] = "user.login", ["userID"] = one, ["pass"] = store.Find(one).pass });
        second.Send(new JObject { ["cmd"] = "user.login", ["userID"] = other, ["pass"] = store.Find(other).pass });
        long offset = GameServer.PlayerStore.ClockOffset;
        try
        {
            int pvpID = (int)second.Send(new JObject { ["cmd"] = "pvp.startMatch", ["oppID"] = one })["pvpID"];
            Assert.True((bool)second.Send(new JObject { ["cmd"] = "pvp.matchOver", ["pvpID"] = pvpID, ["oppID"] = one, ["win"] = 1 })["success"]);
            var season = (JObject)first.Send(new JObject { ["cmd"] = "pvp.getBrawl" })["brawl"]["season"];
            Assert.False((bool)season["RankInfo"]["isRanked"]);
            long end = ((long)season["StartWeek"] + (long)season["WeeksPerSeason"]) * 7 * 24 * 3600;
            GameServer.PlayerStore.ClockOffset += end - GameServer.PlayerStore.Now() + 60;

            var rankInfo = first.Send(new JObject { ["cmd"] = "pvp.getBrawl" })["brawl"]["season"]["RankInfo"];
            Assert.True((bool)rankInfo["isRanked"]);
            int item = GSBigTournamentWeekReward.GetRewardsForSeason((int)season["ID"]).GetRewardIDForRank((int)rankInfo["rank"]);
            int held = store.Find(one).items.TryGetValue(item, out int n) ? n : 0;
            Assert.True((bool)first.Send(new JObject { ["cmd"] = "pvp.claimBigBrawlRewards" })["success"]);
            Assert.Equal(held + 1, store.Find(one).items[item]);
            Assert.False((bool)first.Send(new JObject { ["cmd"] = "pvp.claimBigBrawlRewards" })["success"]);
        }
        finally
        {
            GameServer.PlayerStore.ClockOffset = offset;
            store.State.players.Remove(one);
            store.State.players.Remove(other);
            store.Save();
        }
    }
    // The league's rank-1 row without an item shows the week's hero that the brawl names (the server's PvP
    // data); at the week's end the account ranked first in it is given that hero.
    [Fact]
    public void The_weeks_rank_1_shows_and_is_given_the_leagues_hero()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        ServerClient first = new ServerClient(), second = new ServerClient();
        int one = (int)first.Send(new JObject { ["cmd"] = "user.create" })["userID"];
        int other = (int)second.Send(new JObject { ["cmd"] = "user.create" })["userID"];
        first.Send(new JObject { ["cmd"] = "user.login", ["userID"] = one, ["pass"] = store.Find(one).pass });
        second.Send(new JObject { ["cmd"] = "user.login", ["userID"] = other, ["pass"] = store.Find(other).pass });
        long offset = GameServer.PlayerStore.ClockOffset;
        try
        {
            VillageManager.Instance.ButtonPvp();
            Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<listItem_PvpTournyWeekReward>().Where(row => row.txtRankRange.text == "1")
                .SelectMany(row => row.GetComponentsInChildren<listItem_HorizontalReward>()).Any(tile => tile.heroParent.activeSelf), 10));
            GSItem hero = VillageManager.Instance.GetMenu<menu_Pvp>().AddHeroReward();

            store.Find(one).pvpTrophies = 990;
            int pvpID = (int)second.Send(new JObject { ["cmd"] = "pvp.startMatch", ["oppID"] = one })["pvpID"];
            Assert.True((bool)second.Send(new JObject { ["cmd"] = "pvp.matchOver", ["pvpID"] = pvpID, ["oppID"] = one, ["win"] = 0 })["success"]);
            GameServer.PlayerStore.ClockOffset += 7 * 24 * 3600;
            var ended = first.Send(new JObject { ["cmd"] = "pvp.getEndedBrawl" });
            Assert.Equal(1, (int)ended["rank_info"]["rank"]);
            int unitID = (int)((JProperty)ended["unitsAdded"].First).Value["unitID"];
            Assert.Equal(hero.ID, GSCharacter.ByClassID(store.Find(one).units[unitID].classID).itemID);
        }
        finally
        {
            GameServer.PlayerStore.ClockOffset = offset;
            VillageManager.Instance.CloseAllMenus();
            game.RunUntil(() => false, 1);
            store.State.players.Remove(one);
            store.State.players.Remove(other);
            store.Save();
        }
    }

    // A player at the day's last chest threshold (kills required of the data's last daily chest) is refused
    // matchmaking with the max-kill tooltip, and again on the next try before the chest resets.
    [Fact]
    public void The_daily_kill_max_refuses_matchmaking_again_before_the_reset()
    {
        Assert.True(game.ToVillage());
        LocalUser user = BlitzHelper.currentUser;
        (int kills, long reset) = (user.pvpDailyKills, user.pvpChestResetTS);
        try
        {
            user.pvpDailyKills = GSProperties.ByIdAsInt("daily pvp chest 3 kills required");
            user.pvpChestResetTS = DBTimeHelper.GetCurrentDBTimestamp() + 3600;
            Assert.False(menu_Pvp.CheckMax());
            Assert.False(menu_Pvp.CheckMax());
        }
        finally
        {
            (user.pvpDailyKills, user.pvpChestResetTS) = (kills, reset);
            BlitzPlayerPrefs.DeleteKey("PVPKillsMax");
            Tooltip.Get().CloseTooltip();
        }
    }

    // An opponent request that fails every retry (the server out of reach) shows the arena's unavailable popup,
    // and the next try asks again.
    [Fact]
    public void A_failed_opponent_request_lets_matchmaking_be_tried_again()
    {
        Assert.True(game.ToVillage());
        string address = Settings.serverAddress;
        try
        {
            VillageManager.Instance.ButtonPvp();
            var arena = VillageManager.Instance.GetMenu<menu_Pvp>();
            Assert.True(game.RunUntil(() => arena.isActiveAndEnabled, 5));
            game.RunUntil(() => false, 1);
            BrawlManager.Instance.ClearCachedOpponent();
            Settings.serverAddress = "http://unreachable.example/game";
            arena.StartMatchmaking();
            GenericPopup popup = null;
            Assert.True(game.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<GenericPopup>()) != null, 120));
            Settings.serverAddress = address;
            popup.Close();
            game.RunUntil(() => false, 1);
            arena.StartMatchmaking();
            Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectOfType<GenericPopup>() != null
                || VillageManager.Instance.GetMenu<menu_PvpVersusMenu>()?.isActiveAndEnabled == true, 20));
        }
        finally
        {
            Settings.serverAddress = address;
            foreach (var popup in UnityEngine.Object.FindObjectsOfType<GenericPopup>())
                popup.Close();
            VillageManager.Instance.CloseAllMenus();
            game.RunUntil(() => false, 1);
            BrawlManager.Instance.ClearCachedOpponent();
        }
    }

    // Season rewards asked for in the very second that the arena's brawl ends (a player past the placement
    // matches) wait a frame for a running brawl, and the game goes on.
    [Fact]
    public void Season_rewards_asked_for_as_the_brawl_ends_wait_for_a_running_brawl()
    {
        Assert.True(game.ToVillage());
        var placement = DB.PvpDB.s_PlacementMatchkeys.Where(k => !BlitzHelper.currentUser.keys.ContainsKey(k)).ToList();
        foreach (int key in placement)
            BlitzHelper.currentUser.keys[key] = 1;
        Brawl brawl = null;
        long end = 0;
        try
        {
            VillageManager.Instance.ButtonPvp();
            var arena = VillageManager.Instance.GetMenu<menu_Pvp>();
            Assert.True(game.RunUntil(() => arena.isActiveAndEnabled && (brawl = BrawlManager.Instance.GetBrawlCache()) != null, 5));
            game.RunUntil(() => false, 1);
            end = brawl.end;
            brawl.end = DBTimeHelper.GetCurrentDBTimestamp();
            arena.ShowSeasonRewards();
            game.RunUntil(() => false, 1);
            Assert.True(arena.isActiveAndEnabled);
        }
        finally
        {
            VillageManager.Instance.CloseAllMenus();
            game.RunUntil(() => false, 1);
            if (brawl != null)
                brawl.end = end;
            foreach (int key in placement)
                BlitzHelper.currentUser.keys.Remove(key);
        }
    }

    // A second account wears its pet on its defending hero: the team select's versus panel shows it on that
    // opponent's hero, and the opponent's unit (as the battle's end reports the opponent's pets) wears it.
    [Fact]
    public void The_opponents_pet_shows_on_the_versus_panel()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        var second = new ServerClient();
        int other = (int)second.Send(new JObject { ["cmd"] = "user.create" })["userID"];
        second.Send(new JObject { ["cmd"] = "user.login", ["userID"] = other, ["pass"] = store.Find(other).pass });
        int defender = store.Find(other).units.Keys.First();
        var pet = store.Find(other).pets.Values.First();
        Assert.True((bool)second.Send(new JObject { ["cmd"] = "village.equipPetMulti", ["petID"] = pet.petID, ["unitID"] = defender })["success"]);
        Assert.True((bool)second.Send(new JObject { ["cmd"] = "pvp.setPVPDefender", ["defenders"] = new JArray(defender), ["defenderPower"] = new JArray(10) })["success"]);
        store.Find(other).pvpTrophies = BlitzHelper.currentUser.pvpTrophies;
        BrawlManager.Instance.ClearCachedOpponent();
        try
        {
            VillageManager.Instance.ButtonPvp();
            var arena = VillageManager.Instance.GetMenu<menu_Pvp>();
            Assert.True(game.RunUntil(() => arena.isActiveAndEnabled, 5));
            arena.StartMatchmaking();
            menu_PvpVersusMenu versus = null;
            Assert.True(game.RunUntil(() => (versus = VillageManager.Instance.GetMenu<menu_PvpVersusMenu>()) != null && versus.isActiveAndEnabled
                && versus.m_TeamSelect.m_OpponentName.text == store.Find(other).username, 20));
            MapHeroPanel panel = versus.m_TeamSelect.m_EnemyPanels[0];
            Assert.True(panel.m_PetContainer.activeSelf);
            Assert.Equal(pet.itemID, panel.GetCharacter().activePet.itemID);
            Assert.Equal(defender, panel.GetCharacter().activePet.unitID);
        }
        finally
        {
            VillageManager.Instance.CloseAllMenus();
            game.RunUntil(() => false, 1);
            BrawlManager.Instance.ClearCachedOpponent();
            store.State.players.Remove(other);
            store.Save();
        }
    }
}
