using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

// The tests that start the game share this process's engine stand-in, so they run one at a time, the start's
// own test first (a start that gets past login leaves the player logged in for any start after it).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("StartTestFirst", "Game.Tests")]

public class StartTestFirst : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => c.DisplayName.Contains(nameof(StartTests)) ? 0 : 1);
}

public class BattleTests
{
    // The intro battle as a new player meets it: from the first scene (the server stand-in in this process on a
    // free port) the story is read, PreBattleClearManager loads the battle, the player's auto battle plays it through
    // both waves, and BattleManager reports it over and won.
    [Fact]
    public void Intro_battle_is_played_through_both_waves_to_a_win()
    {
        string temp = Path.Combine(Path.GetTempPath(), "battle-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temp);
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        string stand = "127.0.0.1:" + port, data = DataDir();
        Environment.SetEnvironmentVariable("STANDIN_HOSTS", "cdn-endpoints.game.example=" + stand + ",ip-api.com=" + stand
            + ",tools.logs.example=" + stand + ",tools.studio.example=" + stand);
        Environment.SetEnvironmentVariable("STANDIN_PLAYERPREFS", Path.Combine(temp, "prefs.json"));
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT", Path.Combine(temp, "persistent"));
        Environment.SetEnvironmentVariable("STANDIN_PREFABS", Path.Combine(data, "prefabs"));
        Environment.SetEnvironmentVariable("GAME_RESOURCES", Path.Combine(data, "Resources"));
        Environment.SetEnvironmentVariable("GAMESERVER_STATE", Path.Combine(temp, "player.json"));
        new Thread(() => GameServer.Program.Main(new[] { port.ToString(), data })) { IsBackground = true }.Start();
        for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(50);

        global::Program.Register();
        StandIn.LoadFirstScene("StartScene");
        Button storyContinue = null;
        Assert.True(RunUntil(() => (storyContinue = GameObject.Find("m_ContinueScreenwideButton")?.GetComponent<Button>()) != null));
        while (storyContinue.IsActive()) { storyContinue.Press(); StandIn.Run(0.5f, 1f / 30f); }
        Assert.True(RunUntil(() => BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION));
        menu_BattleOptions.ToggleAutoBattle(true);
        Assert.True(RunUntil(BattleManager.IsBattleOver));

        Assert.True(BattleManager.DidPlayerWin());
        Assert.Equal(1, BattleManager.Instance().currentWave);
        Assert.Equal(3, BattleManager.Instance().defeatedEnemies.Count);
        try { Directory.Delete(temp, true); } catch (IOException) { }
    }

    static bool RunUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(120)) StandIn.RunFrame(1f / 30f);
        return done();
    }

    static bool Listening(int port)
    {
        try { using (new TcpClient("127.0.0.1", port)) return true; }
        catch (SocketException) { return false; }
    }

    static string DataDir()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "endpoints")))
                return Path.Combine(dir.FullName, "data");
        throw new DirectoryNotFoundException("data folder");
    }
}
