using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using Xunit;

// The dungeons through their managers with the server stand-in: two draft dungeon floors cleared and a
// floor reward claimed, a tower defeat (a strike) and two floors climbed, a daily dungeon floor cleared
// and its reward claimed; the progress is the server's kept state.
[Collection("game")]
public class DungeonTests
{
    readonly GameRun game;

    public DungeonTests(GameRun game)
    {
        this.game = game;
    }

    // Frames of the game until the condition holds. The managers are driven from the login on, so the
    // test doesn't need the way to the village (nothing is pressed meanwhile).
    static bool Frames(System.Func<bool> done, double seconds)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            UnityEngine.StandIn.RunFrame(1f / 30f);
        }
        return done();
    }

    ServerObj_Response Answer(System.Action<System.Action<ServerObj_Response>> send)
    {
        ServerObj_Response answer = null;
        send(r => answer = r);
        Assert.True(Frames(() => answer != null, 10));
        return answer;
    }

    // Lets the message sent go and its answer come back (a battle's start reaches the server before its end).
    static void Settle()
    {
        Frames(() => false, 1);
    }

    // Logged in, with the tower's and the daily dungeon's progress that the login asks for.
    static bool Ready()
    {
        if (!LoginManager.loggedIn || TowerManager.Instance.MonthID <= 0)
        {
            return false;
        }
        try
        {
            return DailyDungeonManager.Instance.GetCurrentDungeon(false) != null;
        }
        catch (System.NullReferenceException)
        {
            return false;
        }
    }

    [Fact]
    public void DungeonFloorsAreClearedAndKeptByTheServer()
    {
        Assert.True(Frames(Ready, 180));
        var player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        // The draft dungeon opens at its unlock level: the player is given that level.
        long exp = BlitzHelper.currentUser.exp + DB.AccountLevelDB.ExpToLevel(GSLevelUnlock.ByFeature("draft dungeon"));
        player.exp = BlitzHelper.currentUser.exp = exp;

        // ---- draft dungeon: two floors of five battles, the first floor's reward claimed between them
        var draft = DraftDungeonManager.Instance;
        draft.Enable();
        Assert.True(Frames(() => !draft.IsDisabled(), 10));
        long coins = player.currency[2];
        for (int floor = 0; floor < 2; floor++)
        {
            draft.StartBattle();
            Settle();
            for (int battle = 0; battle < DraftDungeonManager.MAX_BATTLES_PER_FLOOR; battle++)
            {
                draft.CompleteBattle(new Dictionary<int, BattleCharacter>(), true);
                Settle();
            }
            Assert.Equal(floor + 1, player.draftDungeon.floorIndex);
            Assert.Equal(floor, player.draftDungeon.rewardFloorIndex);
            if (floor == 0)
            {
                ServerObj_Response claimed = null;
                Assert.NotNull(draft.ClaimFloorReward(r => claimed = r));
                Assert.True(Frames(() => claimed != null, 10));
                Assert.True(claimed.success);
                Assert.Equal(-1, player.draftDungeon.rewardFloorIndex);
                Assert.True(player.currency[2] > coins);
                // A second claim of the same floor is refused by the game itself: nothing is sent.
                Assert.Null(draft.ClaimFloorReward());
            }
        }
        Assert.True(draft.IsDungeonComplete());
        Assert.Equal(2, player.draftDungeon.deepestFloorIndex);

        // ---- tower: a defeat is a strike, then two floors climbed
        var tower = TowerManager.Instance;
        var heroes = BlitzHelper.currentUser.units.Values.ToList();
        tower.StartBattle(0, heroes);
        Settle();
        Answer(cb => tower.EndBattle(false, cb));
        Assert.Equal(1, tower.StrikeCount);
        Assert.True(player.tower.strikeCooldownTS > 0);
        for (int floor = 0; floor < 2; floor++)
        {
            tower.StartBattle(floor, heroes);
            Settle();
            var won = Answer(cb => tower.EndBattle(true, cb));
            Assert.True(won.success, won.error);
        }
        Assert.Equal(2, tower.CurrentFloorIndex);
        Assert.Equal(2, player.tower.floorIndex);

        // ---- daily dungeon: today's dungeon's first floor cleared, its reward claimed
        var daily = DailyDungeonManager.Instance;
        var dungeon = daily.GetCurrentDungeon(false);
        Assert.NotNull(dungeon);
        daily.StartBattle(dungeon.id, 0, 0);
        Settle();
        var cleared = Answer(cb => daily.EndBattle(true, cb));
        Assert.True(cleared.success, cleared.error);
        Assert.True(daily.GetProgress(dungeon.id).floorRewardAvailable);
        Assert.True(player.dailyDungeons[dungeon.id].floorRewardAvailable);
        var reward = Answer(cb => ServerManager.Instance.SendMSG_DailyDungeonCollectRewards(dungeon.id, cb));
        Assert.True(reward.success && reward.itemsAdded.Length > 0);
        Assert.False(player.dailyDungeons[dungeon.id].floorRewardAvailable);
        Assert.Equal(1, player.dailyDungeons[dungeon.id].floorIndex);
    }
}
