using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using Xunit;

// The game as the README starts it, once for every test of the "game" collection (the engine stand-in is
// one per process): the server stand-in in this process on a free port with its state in a temp folder,
// the host's scenes and prefabs on the engine stand-in, and a new player taken from the first scene
// through the story and the intro battle to the village. The tests then run the jobs from there, in turn.
public sealed class GameRun : IDisposable
{
    public readonly string Temp = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    public readonly GameServer.GameMessages Server;

    public GameRun()
    {
        Directory.CreateDirectory(Temp);
        int port = FreePort();
        string stand = "127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("STANDIN_HOSTS", "cdn-endpoints.game.example=" + stand + ",ip-api.com=" + stand
            + ",tools.logs.example=" + stand + ",tools.studio.example=" + stand);
        Environment.SetEnvironmentVariable("STANDIN_PLAYERPREFS", Path.Combine(Temp, "prefs.json"));
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT", Path.Combine(Temp, "persistent"));
        Environment.SetEnvironmentVariable("STANDIN_PREFABS", Path.Combine(DataDir(), "prefabs"));
        Environment.SetEnvironmentVariable("GAME_RESOURCES", Path.Combine(DataDir(), "Resources"));
        Environment.SetEnvironmentVariable("GAMESERVER_STATE", Path.Combine(Temp, "server.json"));

        // The server thread ends with the test process.
        var server = new Thread(() => GameServer.Program.Main(new[] { port.ToString(), DataDir() })) { IsBackground = true };
        server.Start();
        GameServer.Program.Started.Wait(TimeSpan.FromSeconds(60));
        Server = GameServer.Program.Messages;

        global::Program.Register();
        StandIn.LoadFirstScene("StartScene");
    }

    // Runs frames until the condition holds (or that much game time has passed). Before each frame the server's answers
    // to the requests in flight are waited for, so that each comes on the frame after its request, however busy the machine;
    // and after the last, so that the test reads and sets the server's state while its thread is idle.
    public bool RunUntil(Func<bool> done, double seconds = 60)
    {
        for (int frame = 0; !done() && frame < seconds * 30; frame++)
        {
            StandIn.AwaitRequests(30);
            StandIn.RunFrame(1f / 30f);
        }
        StandIn.AwaitRequests(30);
        return done();
    }

    // The game's clock (DBTimeHelper) may run a second behind the server's, whose times are whole seconds: what the game
    // reads from it against a server time is waited for in real time, at most two seconds.
    public static bool ByTheClock(Func<bool> done)
    {
        for (int i = 0; i < 20 && !done(); i++)
            Thread.Sleep(100);
        return done();
    }

    // The new player's way to the village, once: the story's lines are tapped on and the intro battle is
    // fought by the game's own auto battle (its button pressed on the player's first turn); how the battle
    // ended is kept in IntroBattle (won, waves fought, enemies defeated).
    public (bool won, int waves, int defeated)? IntroBattle;
    bool visited;

    public bool ToVillage()
    {
        return RunUntil(() =>
        {
            var story = UnityEngine.Object.FindObjectOfType<StoryPopup>();
            if (!InVillage() && story != null && story.isActiveAndEnabled)
                Press(story.transform, "m_ContinueScreenwideButton");
            if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION && !menu_BattleOptions.IsAutoBattleOn())
                Press(BattleUIManager.Instance().transform, "m_AutoBattleButton");
            if (IntroBattle == null && BattleManager.IsBattleOver())
                IntroBattle = (BattleManager.DidPlayerWin(), BattleManager.Instance().currentWave + 1, BattleManager.Instance().defeatedEnemies.Count);
            // A battle that a test left, over and answered: back to the village, as its end screen's village button goes.
            if (visited && !InVillage() && BattleOverManager.Get() != null && BattleOverManager.Get().BattleOverResponseReceived && PostBattleClearManager.Instance.IsDone())
                PostBattleClearManager.Instance.EnterVillage();
            visited |= InVillage();
            return InVillage();
        }, 180) && Settled() && Home();
    }

    // Back at the village's home, whatever the test before left: every popup and menu closed (a popup's okay may restart
    // the game), the player in no guild.
    bool Home()
    {
        foreach (var popup in UnityEngine.Object.FindObjectsOfType<GenericPopup>())
            popup.Close();
        if (Server.Store.Find(BlitzHelper.currentUser.ID).guildID != 0)
        {
            ServerObjects.ServerObj_Response left = null;
            Singleton<GuildManager>.Instance.Leave(r => left = r);
            RunUntil(() => left != null, 10);
            BlitzHelper.currentUser.guild = null;
        }
        VillageManager.Instance.CloseAllMenus();
        return RunUntil(() => VillageManager.Instance.AtVillageHome(), 10) && Settled();
    }

    // The village settles: the conditional tutorials whose conditions are met have run (with no steps in the
    // shipped tutorial data each only records its key, and some close the menus).
    bool Settled()
    {
        for (int quiet = 0, i = 0; quiet < 3 && i < 60; i++)
        {
            if (!RunUntil(() => !IntroTutorialManager.isTutorial, 20)) return false;
            quiet = IntroTutorialManager.ConditionalTutorialsCheck() ? 0 : quiet + 1;
            RunUntil(() => false, 0.5);
        }
        return !IntroTutorialManager.isTutorial;
    }

    public bool InVillage() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && IntroTutorialManager.IsInitialized();

    // Presses the active button of that name under the object, as a tap would.
    public static bool Press(Transform under, string name)
    {
        var button = under.GetComponentsInChildren<Button>().FirstOrDefault(b => b.gameObject.name == name);
        if (button == null) return false;
        button.Press();
        return true;
    }

    public void Dispose()
    {
        try { Directory.Delete(Temp, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string DataDir()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "endpoints")))
                return Path.Combine(dir.FullName, "data");
        throw new DirectoryNotFoundException("data folder");
    }
}

// Another game's messages to the server stand-in, as ServerManager posts them (plain, the session in its
// header): a second account, or the player's own session where a test asks what the game's menus never send.
public sealed class ServerClient
{
    static readonly HttpClient http = new HttpClient();
    string session;

    public ServerClient(string session = null)
    {
        this.session = session;
    }

    public JObject Send(JObject msg)
    {
        string host = Environment.GetEnvironmentVariable("STANDIN_HOSTS").Split(',')[0].Split('=')[1];
        var request = new HttpRequestMessage(HttpMethod.Post, "http://" + host + "/game")
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["json"] = msg.ToString() }),
        };
        if (session != null)
            request.Headers.Add("X-DALNELIO-SESSIONID", session);
        HttpResponseMessage response = http.Send(request);
        if (response.Headers.TryGetValues("X-DALNELIO-SESSIONID", out var values))
            session = values.First();
        return JObject.Parse(response.Content.ReadAsStringAsync().Result);
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameRun>
{
}
