using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class GuildTests
{
    readonly GameRun game;

    public GuildTests(GameRun game)
    {
        this.game = game;
    }

    // The player founds a request-only guild in the guild hub (its creation cost taken); a second account asks
    // to join it as its game would (user.create, user.login, guild_list.search, guild.guildJoinRequest); the
    // leader's guild menu shows the request and accepts it.
    [Fact]
    public void A_founded_guild_takes_in_a_second_player_who_asked_to_join()
    {
        Assert.True(game.ToVillage());
        GameServer.Player leader = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        Assert.Equal(0, leader.guildID);
        long coins = leader.currency[2];
        VillageManager.Instance.ButtonGuilds();
        Assert.True(game.RunUntil(() => Open<menu_GuildHub>() != null, 10));
        Frames(1); // set up once open
        var hub = Open<menu_GuildHub>();
        hub.guildNameInput.text = "Testfolk";
        hub.GuildTypeLeftClick();
        hub.SwitchGod();
        Assert.True(game.RunUntil(() => Open<menu_GuildGods>() != null, 10));
        Frames(1);
        Open<menu_GuildGods>().ChooseTitanClick(295);
        Frames(6); // past GuildManager's 5 s reuse of the village's guild info
        hub.GuildCreateClick();
        Assert.True(game.RunUntil(() => Open<menu_Guild>() != null && Open<menu_Guild>().guildInfoLoaded, 20));
        GameServer.GuildRecord guild = game.Server.Store.State.guilds[leader.guildID];
        Assert.Equal((int)GuildType.Private, guild.guildType);
        Assert.Equal((int)ServerObjects.GuildRank.GuildLeader, guild.members[leader.userID].rank);
        Assert.Equal(coins - GSProperties.ByIdAsInt("guild creation cost"), leader.currency[2]);

        using (var http = new HttpClient())
        {
            JObject created = Send(http, null, new JObject { ["cmd"] = "user.create" }, out _);
            Send(http, null, new JObject { ["cmd"] = "user.login", ["userID"] = created["userID"], ["pass"] = created["pass"] }, out string session);
            JObject found = Send(http, session, new JObject { ["cmd"] = "guild_list.search", ["nameSearch"] = "Testf" }, out _);
            Assert.Contains(found["guildList"], g => (int)g["guildID"] == guild.guildID);
            Assert.True((bool)Send(http, session, new JObject { ["cmd"] = "guild.guildJoinRequest", ["guildID"] = guild.guildID }, out _)["success"]);
            int second = (int)created["userID"];

            Frames(6);
            Open<menu_Guild>().LoadGuildData();
            Assert.True(game.RunUntil(() => Open<menu_Guild>().GetComponentInChildren<GuildJoinRequestObject>() != null, 10));
            Open<menu_Guild>().GetComponentInChildren<GuildJoinRequestObject>().JoinButtonClicked();
            Assert.True(game.RunUntil(() => guild.members.ContainsKey(second), 10));
            Assert.Equal(guild.guildID, game.Server.Store.Find(second).guildID);
            Assert.Empty(guild.requests);

            // The village as it was: the menu closed, the player out of the guild, the second account gone.
            Open<menu_Guild>().CloseMenu();
            Singleton<GuildManager>.Instance.Leave(resp => { });
            Assert.True(game.RunUntil(() => leader.guildID == 0, 10));
            BlitzHelper.currentUser.guild = null;
            game.Server.Store.State.guilds.Remove(guild.guildID);
            game.Server.Store.State.players.Remove(second);
        }
    }

    static T Open<T>() where T : GameMenu
    {
        return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(m => m.isActiveAndEnabled);
    }

    // Game time passes frame by frame.
    static void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 30f)
            StandIn.RunFrame(1f / 30f);
    }

    // A message to the server stand-in as ServerManager posts it (plain, the session in its header).
    static JObject Send(HttpClient http, string session, JObject msg, out string newSession)
    {
        string host = Environment.GetEnvironmentVariable("STANDIN_HOSTS").Split(',')[0].Split('=')[1];
        var request = new HttpRequestMessage(HttpMethod.Post, "http://" + host + "/game")
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["json"] = msg.ToString() }),
        };
        if (session != null)
            request.Headers.Add("X-DALNELIO-SESSIONID", session);
        HttpResponseMessage response = http.Send(request);
        newSession = response.Headers.TryGetValues("X-DALNELIO-SESSIONID", out var values) ? values.First() : null;
        return JObject.Parse(response.Content.ReadAsStringAsync().Result);
    }
}
