using System;
using System.Collections.Generic;
using System.Linq;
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
        long coins = leader.currency[(int)LocalUser.CurrencyEnum.coins];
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
        Frames(9); // past GuildManager's 5 s reuse of the guild info that the hub may ask for as the titans' menu closes
        hub.GuildCreateClick();
        Assert.True(GuildMenuLoaded());
        GameServer.GuildRecord guild = game.Server.Store.State.guilds[leader.guildID];
        Assert.Equal((int)GuildType.Private, guild.guildType);
        Assert.Equal((int)ServerObjects.GuildRank.GuildLeader, guild.members[leader.userID].rank);
        Assert.Equal(coins - GSProperties.ByIdAsInt("guild creation cost"), leader.currency[(int)LocalUser.CurrencyEnum.coins]);

        {
            var client = new ServerClient();
            JObject created = client.Send(new JObject { ["cmd"] = "user.create" });
            client.Send(new JObject { ["cmd"] = "user.login", ["userID"] = created["userID"], ["pass"] = created["pass"] });
            JObject found = client.Send(new JObject { ["cmd"] = "guild_list.search", ["nameSearch"] = "Testf" });
            Assert.Contains(found["guildList"], g => (int)g["guildID"] == guild.guildID);
            Assert.True((bool)client.Send(new JObject { ["cmd"] = "guild.guildJoinRequest", ["guildID"] = guild.guildID })["success"]);
            int second = (int)created["userID"];

            // The menu loads again past GuildManager's 5 s reuse of its cached guild info (a refresh of the menu's own may
            // have been sent in the meantime, without the requests: then once more).
            bool listed = false;
            for (int tries = 0; tries < 3 && !listed; tries++)
            {
                Frames(6);
                Open<menu_Guild>().LoadGuildData();
                listed = game.RunUntil(() => Open<menu_Guild>().GetComponentInChildren<GuildJoinRequestObject>() != null, 3);
            }
            Assert.True(listed);
            // The request's chat entry, among the server's entries that carry Unix seconds, is stamped at about now on that scale.
            GuildManager.ChatEntry asked = Singleton<GuildManager>.Instance.ChatStackSince(-1).Single(e => e.m_ChatType == ChatType.joinRequested);
            Assert.InRange(asked.m_ts, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5);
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

    // The player founds a guild with titan 295 and donates his hero 1's tokens to it from the guild menu's donation
    // popup (a hero picked, the donate button held): the titan takes each token's points (GuildDonation by the hero's
    // rarity), the player its coins (double for the day's bonus hero), and the bar's filled stretch brings him the titan's chest.
    [Fact]
    public void Hero_tokens_donated_to_the_titan_give_it_exp_the_donor_coins_and_a_chest()
    {
        Assert.True(game.ToVillage());
        GameServer.Player p = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        VillageManager.Instance.ButtonGuilds();
        Assert.True(game.RunUntil(() => Open<menu_GuildHub>() != null, 10));
        Frames(1);
        Open<menu_GuildHub>().guildNameInput.text = "Titanfeeders";
        Open<menu_GuildHub>().SwitchGod();
        Assert.True(game.RunUntil(() => Open<menu_GuildGods>() != null, 10));
        Frames(1);
        Open<menu_GuildGods>().ChooseTitanClick(295);
        Frames(9); // past GuildManager's 5 s reuse of the guild info, as above
        Open<menu_GuildHub>().GuildCreateClick();
        Assert.True(GuildMenuLoaded());
        GameServer.GuildRecord guild = game.Server.Store.State.guilds[p.guildID];
        long coins = p.currency[(int)LocalUser.CurrencyEnum.coins];

        Open<menu_Guild>().DonateTokenClick();
        DonationsPopup popup = Open<menu_Guild>().donateTokenGO;
        GSCharacter hero = popup.GetUnits().Select(u => u.character).OrderByDescending(c => p.items.TryGetValue(c.tokenItemID, out int n) ? n : 0).First(); // the most tokens
        int tokens = p.items[hero.tokenItemID];
        popup.MoveDonator(hero.classID);
        popup.DonateHeld();
        Frames(tokens * 0.1f + 1);
        popup.DonateReleased();
        Assert.True(game.RunUntil(() => guild.titans[295].exp > 0, 10));
        GSGuildDonation perToken = GSGuildDonation.ByRarity(hero.rarity);
        Assert.Equal((int)perToken.points * tokens, guild.titans[295].exp);
        Assert.Equal(coins + perToken.coinReward * tokens * (BlitzHelper.currentUser.guild.guildInfo.donationBonus.itemID == hero.tokenItemID ? 2 : 1), p.currency[(int)LocalUser.CurrencyEnum.coins]);
        Assert.Equal(0, p.items.TryGetValue(hero.tokenItemID, out int left) ? left : 0);
        Assert.Single(p.guildChests);
        Assert.True(game.RunUntil(() => Singleton<GuildManager>.Instance.ChestCount == 1, 5));

        // The village as it was: the popup and menu closed, the player out of the guild.
        popup.Close();
        Open<menu_Guild>().CloseMenu();
        Singleton<GuildManager>.Instance.Leave(resp => { });
        Assert.True(game.RunUntil(() => p.guildID == 0, 10));
        BlitzHelper.currentUser.guild = null;
    }

    // A second account founds an open guild and a third joins it; the player joins from its member view and the founder
    // makes him an officer. The officer's tap on the plain member offers the kick and the promote (a plain member has
    // no lower rank to be demoted to).
    [Fact]
    public void An_officer_can_kick_and_promote_a_plain_member()
    {
        Assert.True(game.ToVillage());
        GameServer.Player p = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        var accounts = new List<(ServerClient client, int userID)>();
        for (int i = 0; i < 2; i++)
        {
            var client = new ServerClient();
            JObject created = client.Send(new JObject { ["cmd"] = "user.create" });
            client.Send(new JObject { ["cmd"] = "user.login", ["userID"] = created["userID"], ["pass"] = created["pass"] });
            accounts.Add((client, (int)created["userID"]));
        }
        int guildID = (int)accounts[0].client.Send(new JObject { ["cmd"] = "guild.create", ["name"] = "Officerhall", ["titanID"] = 295 })["guildID"];
        Assert.True((bool)accounts[1].client.Send(new JObject { ["cmd"] = "guild.joinOpenGuild", ["guildID"] = guildID })["success"]);

        VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, menu => menu.Setup(new Guild { guildInfo = new ServerObjects.GuildInfo { guildID = guildID } }));
        Assert.True(game.RunUntil(() => Open<menu_GuildMembers>() != null && Open<menu_GuildMembers>().GetComponentsInChildren<GuildMemberItem>().Length == 2, 10));
        Open<menu_GuildMembers>().OnJoinClicked();
        Assert.True(GuildMenuLoaded());
        Assert.True((bool)accounts[0].client.Send(new JObject { ["cmd"] = "guild.adjustRank", ["userID"] = p.userID, ["newRank"] = (int)ServerObjects.GuildRank.Officer })["success"]);
        // The menu loads again past GuildManager's 5 s reuse of its cached guild info (once more if a refresh came between).
        Func<bool> officer = () => BlitzHelper.currentUser.guild.GetGuildMemberByID(p.userID)?.MemberRank == ServerObjects.GuildRank.Officer;
        for (int tries = 0; tries < 3 && !officer(); tries++)
        {
            Frames(6);
            Open<menu_Guild>().LoadGuildData();
            game.RunUntil(officer, 3);
        }
        Open<menu_Guild>().MembersClick();
        GuildMemberItem row = null;
        Assert.True(game.RunUntil(() => (row = Open<menu_GuildMembers>()?.GetComponentsInChildren<GuildMemberItem>().FirstOrDefault(r => r.GetMember().PlayerID == accounts[1].userID)) != null, 10));
        row.OnPointerUp(null);
        GuildMemberModify modify = Open<menu_GuildMembers>().GetComponentInChildren<GuildMemberModify>();
        Assert.True(modify.kickButton.activeSelf);
        Assert.True(modify.promoteButton.activeSelf);
        Assert.False(modify.demoteButton.activeSelf);
        // The kick, confirmed (the popup's no button sends it), takes the member out of the guild.
        Open<menu_GuildMembers>().OnKick();
        GenericPopup popup = null;
        Assert.True(game.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<GenericPopup>()) != null, 5));
        popup.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.name == "m_NoButton").onClick.Invoke();
        Assert.True(game.RunUntil(() => game.Server.Store.Find(accounts[1].userID).guildID == 0, 10));

        // The village as it was: the menus closed, the player out of the guild, the guild and the accounts gone.
        VillageManager.Instance.CloseAllMenus();
        Singleton<GuildManager>.Instance.Leave(resp => { });
        Assert.True(game.RunUntil(() => p.guildID == 0, 10));
        BlitzHelper.currentUser.guild = null;
        game.Server.Store.State.guilds.Remove(guildID);
        foreach (var account in accounts)
            game.Server.Store.State.players.Remove(account.userID);
    }

    // The guild menu that the founding opens, loaded. GuildManager answers from its cached guild info for 5 s after a
    // request, so the village's own refresh sent just before the founding closes the new menu as guildless: then the
    // player taps the guilds button again.
    bool GuildMenuLoaded()
    {
        if (game.RunUntil(() => Open<menu_Guild>() != null && Open<menu_Guild>().guildInfoLoaded, 20))
            return true;
        VillageManager.Instance.CloseAllMenus();
        // The guildless menu's chat polls were refused: their popup, which pauses the game's time, closed.
        foreach (var popup in UnityEngine.Object.FindObjectsOfType<GenericPopup>())
            popup.Close();
        Frames(6);
        VillageManager.Instance.ButtonGuilds();
        return game.RunUntil(() => Open<menu_Guild>() != null && Open<menu_Guild>().guildInfoLoaded, 20);
    }

    static T Open<T>() where T : GameMenu
    {
        return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(m => m.isActiveAndEnabled);
    }

    // Game time passes frame by frame.
    void Frames(float seconds)
    {
        game.RunUntil(() => false, seconds);
    }
}
