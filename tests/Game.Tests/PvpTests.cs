using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using ServerObjects;
using Xunit;

[Collection("game")]
public class PvpTests
{
    readonly GameRun game;

    public PvpTests(GameRun game)
    {
        this.game = game;
    }

    // Alone, the player gets no opponent. A second account (made through the server stand-in's own messages,
    // as a second game sends them) sets its defence; the player meets it in the arena's team select, and the
    // matches' ends move the trophies of both sides (none below zero) and log the match for both.
    [Fact]
    public void A_second_account_is_the_opponent_and_a_match_moves_both_sides_trophies()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        int me = BlitzHelper.currentUser.ID;
        Assert.Null(Send(ServerManager.Instance.SendMSG_pvpGetOpponents).oppData);

        var second = new SecondGame();
        int other = (int)second.Send(new JObject { ["cmd"] = "user.create" })["userID"];
        string pass = (string)store.Find(other).pass;
        second.Send(new JObject { ["cmd"] = "user.login", ["userID"] = other, ["pass"] = pass });
        int defender = store.Find(other).units.Keys.First();
        Assert.True((bool)second.Send(new JObject { ["cmd"] = "pvp.setPVPDefender", ["defenders"] = new JArray(defender), ["defenderPower"] = new JArray(10) })["success"]);
        try
        {
            VillageManager.Instance.ButtonPvp();
            var arena = VillageManager.Instance.GetMenu<menu_Pvp>();
            game.RunUntil(() => false, 2);
            arena.StartMatchmaking();
            Assert.True(game.RunUntil(() => VillageManager.Instance.GetMenu<menu_PvpVersusMenu>()?.isActiveAndEnabled == true, 20));
            var versus = VillageManager.Instance.GetMenu<menu_PvpVersusMenu>();
            Assert.True(game.RunUntil(() => versus.m_TeamSelect.m_OpponentName.text == store.Find(other).username, 5));

            int mine = store.Find(me).pvpTrophies;
            Match(other, false, defender);
            int theirs = store.Find(other).pvpTrophies;
            Assert.True(theirs > 0);
            Assert.Equal(Math.Max(0, mine - theirs), store.Find(me).pvpTrophies);
            mine = store.Find(me).pvpTrophies;
            Match(other, true, defender);
            Assert.True(store.Find(me).pvpTrophies > mine);
            Assert.True(store.Find(other).pvpTrophies < theirs);
            Assert.Equal(2, store.Find(me).pvpLogs.Count);
            Assert.Equal(other, (int)store.Find(me).pvpLogs[0]["oppID"]);
            Assert.Equal(me, (int)store.Find(other).pvpLogs[0]["oppID"]);
            Assert.Equal(1, (int)store.Find(other).pvpLogs[1]["status"]);

            versus.CloseMenu();
            // Once closed, the arena asks the skill gem tutorial, which reads the intro's hero (class 86) that this
            // account doesn't hold.
            try { VillageManager.Instance.GetMenu<menu_Pvp>().CloseMenu(); } catch (NullReferenceException) { }
            Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Pvp));
            game.RunUntil(() => false, 1);
        }
        finally
        {
            store.State.players.Remove(other);
            store.Save();
        }
    }

    // A match as the team select opens it and the battle's end reports it (BattleOverManager's pvp end).
    void Match(int oppID, bool win, int defender)
    {
        ServerObj_Response start = Send(cb => ServerManager.Instance.SendMSG_pvpStartMatch(oppID, cb));
        Assert.True(start.pvpID > 0);
        var hero = new { classID = BlitzHelper.currentUser.units.Values.First().classID, level = 1, hpRatio = win ? 1f : 0f, displayPower = 10, damage = 5f, rank = 1, position = 0, awakenedLevel = 0 };
        var enemy = new { classID = game.Server.Store.Find(oppID).units[defender].classID, level = 1, hpRatio = win ? 0f : 1f, displayPower = 10, damage = 5f, rank = 1, position = 0 };
        ServerObj_Response over = Send(cb => ServerManager.Instance.SendMSG_pvpEndMatch(start.pvpID, oppID, win, new List<object> { hero }, new List<object> { enemy }, null,
            null, "", -1, new List<object>(), new List<object>(), cb));
        Assert.True(over.success);
    }

    ServerObj_Response Send(Action<Action<ServerObj_Response>> send)
    {
        ServerObj_Response answer = null;
        bool done = false;
        send(r => { answer = r; done = true; });
        Assert.True(game.RunUntil(() => done, 20));
        return answer;
    }

    // The second game's messages to the server stand-in, as ServerManager posts them (plain).
    sealed class SecondGame
    {
        readonly HttpClient http = new HttpClient();
        readonly string url;
        string session;

        public SecondGame()
        {
            string host = Environment.GetEnvironmentVariable("STANDIN_HOSTS").Split(',')[0].Split('=')[1];
            url = "http://" + host + "/game";
        }

        public JObject Send(JObject msg)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "json", msg.ToString() } }),
            };
            if (session != null)
            {
                request.Headers.Add("X-DALNELIO-SESSIONID", session);
            }
            HttpResponseMessage response = http.Send(request);
            if (response.Headers.TryGetValues("X-DALNELIO-SESSIONID", out var values))
            {
                session = values.First();
            }
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }
}
