using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("game")]
public class RaidTests
{
    readonly GameRun game;

    public RaidTests(GameRun game)
    {
        this.game = game;
    }

    // A rage potion used through the raid's manager is spent on the server and in the player's items;
    // the guild's boost comes back a level up, whose tier gives the raid battle its boost skill.
    [Fact]
    public void A_rage_potion_raises_the_raid_boost_to_a_tier_with_its_skill()
    {
        Assert.True(game.ToVillage());
        game.RunUntil(() => false, GSProperties.ByIdAsInt("minMessageBlockTime"));
        RaidEvent raid = RaidEvent.currentEvent;
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        player.items[511] = 1;
        BlitzHelper.currentUser.items[511] = 1;
        RaidEventBoostData boost = null;
        Singleton<RaidEventManager>.Instance.UseBoostItem(raid.id, 511, b => boost = b);
        Assert.True(game.RunUntil(() => boost != null));
        Assert.Equal(0, player.items[511]);
        Assert.Equal(0, BlitzHelper.currentUser.items[511]);
        Assert.Equal(1, boost.GetCurrentLevel());
        GSRaidEventBoostTier tier = GSRaidEventBoostTier.GetTierForLevel(raid.id, boost.GetCurrentLevel());
        Assert.Equal("raid_titan_boost_1", tier.BoostStaticSkill.skillID);
        // At the tier's lowest level its multiplier lasts one decay period from the level's rise.
        Assert.Equal(tier.MinLevel, boost.GetCurrentLevel());
        Assert.True(GameRun.ByTheClock(() => boost.GetSecondsUntilNextDecay() > 0)); // once the rise has come by the game's clock
        Assert.InRange(boost.GetSecondsUntilMultiplierDecay(), tier.DecayPeriod - 60, tier.DecayPeriod);
    }

    // Two guild mates with their raid teams set: the player fights beside the first; a team skip
    // moves him to the second, spending one of the day's skips and its coins.
    [Fact]
    public void A_team_skip_moves_to_the_next_mates_team_for_its_coins()
    {
        Assert.True(game.ToVillage());
        game.RunUntil(() => false, GSProperties.ByIdAsInt("minMessageBlockTime"));
        RaidEvent raid = RaidEvent.currentEvent;
        var mates = new[] { new ServerClient(), new ServerClient() };
        int guildID = 0;
        foreach (ServerClient mate in mates)
        {
            JObject created = mate.Send(new JObject { ["cmd"] = "user.create" });
            mate.Send(new JObject { ["cmd"] = "user.login", ["userID"] = created["userID"], ["pass"] = created["pass"] });
            guildID = guildID == 0 ? (int)mate.Send(new JObject { ["cmd"] = "guild.create", ["name"] = "Skippers", ["titanID"] = 295 })["guildInfo"]["guildID"]
                : (int)mate.Send(new JObject { ["cmd"] = "guild.joinOpenGuild", ["guildID"] = guildID })["joinedGuildID"];
            GameServer.Player p = game.Server.Store.Find((int)created["userID"]);
            Assert.True((bool)mate.Send(new JObject { ["cmd"] = "raidevent.updateUserTeam", ["eventID"] = raid.id, ["phase"] = "Dormant", ["unitIDs"] = new JArray(p.units.Keys) })["success"]);
        }
        int[] mateIDs = game.Server.Store.Players.Where(p => p.guildID == guildID).Select(p => p.userID).OrderBy(u => u).ToArray();
        ServerObjects.ServerObj_Response joined = null;
        Singleton<GuildManager>.Instance.GuildJoinOpen(guildID, r => joined = r);
        Assert.True(game.RunUntil(() => joined != null) && joined.success);

        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        long coins = player.currency[(int)LocalUser.CurrencyEnum.coins];
        RaidEventData data = null;
        Singleton<RaidEventManager>.Instance.GetEventData(raid.id, d => data = d);
        Assert.True(game.RunUntil(() => data != null));
        Assert.Equal(mateIDs[0], data.NextAvailableTeamUserID);
        int skips = data.TeamSkipsLeft, cost = data.GetTeamSkipCoinCost();
        Assert.True(data.CanSkipTeam() && cost > 0);
        bool skipped = false;
        Singleton<RaidEventManager>.Instance.SkipTeam(raid.id, raid.GetCurrentPhase().Phase, () => skipped = true);
        Assert.True(game.RunUntil(() => skipped));
        Assert.Equal(mateIDs[1], data.NextAvailableTeamUserID);
        Assert.Equal(skips - 1, data.TeamSkipsLeft);
        Assert.Equal(coins - cost, player.currency[(int)LocalUser.CurrencyEnum.coins]);
        Assert.Equal(coins - cost, CurrencyManager.getCurrency(LocalUser.CurrencyEnum.coins));

        ServerObjects.ServerObj_Response left = null;
        Singleton<GuildManager>.Instance.Leave(r => left = r);
        Assert.True(game.RunUntil(() => left != null));
        BlitzHelper.currentUser.guild = null;
        game.Server.Store.State.guilds.Remove(guildID);
        foreach (int id in mateIDs)
            game.Server.Store.State.players.Remove(id);
        System.Threading.Thread.Sleep(System.TimeSpan.FromSeconds(GSProperties.ByIdAsInt("minMessageBlockTime"))); // as EventTests.LetTheMessageWindowPass
    }
}
