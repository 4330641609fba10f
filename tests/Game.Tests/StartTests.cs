using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartTests
{
    // The start as the README runs it: the host's scenes on the engine stand-in, the server stand-in
    // in this process on a free port. From the first scene the game fetches its endpoints, downloads
    // its bundles and game data, and hands on to the login scene.
    [Fact]
    public void First_scene_downloads_the_game_data_and_hands_on_to_login()
    {
        string temp = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temp);
        int port = FreePort();
        string stand = "127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("STANDIN_HOSTS", "cdn-endpoints.game.example=" + stand + ",ip-api.com=" + stand
            + ",tools.logs.example=" + stand + ",tools.studio.example=" + stand);
        Environment.SetEnvironmentVariable("STANDIN_PLAYERPREFS", Path.Combine(temp, "prefs.json"));
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT", Path.Combine(temp, "persistent"));
        Environment.SetEnvironmentVariable("GAMESERVER_STATE", Path.Combine(temp, "player.json"));

        // The server thread ends with the test process; it holds no other process.
        var server = new Thread(() => GameServer.Program.Main(new[] { port.ToString(), DataDir() })) { IsBackground = true };
        server.Start();
        WaitForListener(port);

        global::Program.Register();
        StandIn.LoadFirstScene("StartScene");
        var clock = Stopwatch.StartNew();
        while (UnityEngine.Object.FindObjectOfType<LoginManager>() == null && clock.Elapsed < TimeSpan.FromSeconds(60))
            StandIn.RunFrame(1f / 30f);

        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoginManager>());
        Assert.Equal(1, GSStaticData<GSCharacter>.ByID("1").classID);
        try { Directory.Delete(temp, true); } catch (IOException) { }
    }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static void WaitForListener(int port)
    {
        for (int i = 0; i < 100; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) return; }
            catch (SocketException) { Thread.Sleep(50); }
        }
    }

    static string DataDir()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "endpoints")))
                return Path.Combine(dir.FullName, "data");
        throw new DirectoryNotFoundException("data folder");
    }
}
