using System.Linq;
using Xunit;
using MenuType = VillageManager.MenuType;

[Collection("game")]
public class StartTests
{
    readonly GameRun game;

    public StartTests(GameRun game)
    {
        this.game = game;
    }

    // A new player: the first scene downloads the game data and hands on to login, which creates the
    // account; the intro story is read, the intro battle (the battle scene, its map and models, the player's
    // auto battle) is won through both waves, and the tutorial hands on to the village, where its checkpoint
    // gives the intro battle's key.
    [Fact]
    public void A_new_player_reads_the_story_wins_the_intro_battle_and_enters_the_village()
    {
        Assert.True(game.ToVillage());
        Assert.Equal((true, 2, 3), game.IntroBattle);
        Assert.Null(BattleManager.Instance());
        Assert.True(game.RunUntil(() => game.Server.Store.Find(BlitzHelper.currentUser.ID).keys.ContainsKey(StartSceneManager.INTRO_BATTLE_KEY), 10));
    }

    // The same player started again logs in to the village without the intro battle.
    [Fact]
    public void A_returning_player_logs_in_straight_to_the_village()
    {
        Assert.True(game.ToVillage());
        int user = BlitzHelper.currentUser.ID;
        int accounts = game.Server.Store.Players.Count();
        StartSceneManager.RestartGame();
        Assert.True(game.RunUntil(() => !game.InVillage(), 10));
        bool battled = false;
        Assert.True(game.RunUntil(() => (battled |= BattleManager.Instance() != null) | game.InVillage(), 120));
        Assert.False(battled);
        Assert.Equal(user, BlitzHelper.currentUser.ID);
        Assert.Equal(accounts, game.Server.Store.Players.Count());
    }

    // A player past the levels that carry a key (AccountLevelDB's 6 and on have none) who has claimed each level-up
    // logs in to the village with no level-up popup.
    [Fact]
    public void A_player_past_the_keyed_levels_gets_no_level_up_popup_in_the_village()
    {
        Assert.True(game.ToVillage());
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        long exp = player.exp;
        var claimed = Enumerable.Range(1, 5).Select(l => DB.AccountLevelDB.GetAccountLevelData(l).keyID).Where(k => !player.keys.ContainsKey(k)).ToList();
        player.exp = DB.AccountLevelDB.GetAccountLevelData(6).exp;
        claimed.ForEach(k => player.keys[k] = 1);
        bool popup = false;
        Assert.True(Restart());
        game.RunUntil(() =>
        {
            popup |= VillageManager.Instance.IsMenuOpen(MenuType.Menu_UserLevelPopup);
            VillageManager.Instance.CloseAllMenus();
            return popup;
        }, 5);
        player.exp = exp;
        claimed.ForEach(k => player.keys.Remove(k));
        Assert.True(Restart());
        Assert.False(popup);
    }

    // A start goes on past its wait for the required bundles (the battle's scene among them) only once they are in.
    [Fact]
    public void A_start_goes_on_once_the_required_bundles_are_downloaded()
    {
        Assert.True(game.ToVillage());
        StartSceneManager.RestartGame();
        Assert.True(game.RunUntil(() => BlitzHelper.startSceneRan, 120));
        Assert.True(MenusABM.Get().IsAssetBundleLoaded(BattleManager.BATTLE_SCENE_BUNDLE));
        Assert.True(game.RunUntil(() => game.InVillage(), 120));
    }

    // A request without an error popup whose every retry fails (the server out of reach) hides the small load it showed.
    [Fact]
    public void A_request_that_fails_every_retry_hides_its_small_load()
    {
        Assert.True(game.ToVillage());
        string address = Settings.serverAddress;
        Settings.serverAddress = "http://unreachable.example/game";
        bool answered = false, shown = false;
        ServerManager.Instance.SendMSG_pvpGetLogs(r => answered = true);
        game.RunUntil(() => (shown |= LoadingManager.Instance.IsLoading()) && answered, 120);
        bool hidden = game.RunUntil(() => !LoadingManager.Instance.IsLoading(), 1);
        Settings.serverAddress = address;
        Assert.True(shown && answered && hidden);
    }

    // Batched keys whose send fails every retry (the server out of reach) stay stored, and the next send that
    // reaches the server adds them to the account.
    [Fact]
    public void Batched_keys_whose_send_fails_are_sent_again_later()
    {
        Assert.True(game.ToVillage());
        string address = Settings.serverAddress, stored = "BatchedServerKey_20";
        int held = game.Server.Store.Find(BlitzHelper.currentUser.ID).keys.TryGetValue(20, out int n) ? n : 0;
        ServerManager.Instance.BatchServerKey(20, 2);
        Settings.serverAddress = "http://unreachable.example/game";
        ServerManager.Instance.SendBatchedServerKeys();
        GenericPopup popup = null;
        bool failed = game.RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<GenericPopup>()) != null, 120);
        Settings.serverAddress = address;
        popup?.Close();
        Assert.True(failed);
        Assert.Equal(2, UnityEngine.PlayerPrefs.GetInt(stored, 0));
        ServerManager.Instance.SendBatchedServerKeys();
        Assert.True(game.RunUntil(() => UnityEngine.PlayerPrefs.GetInt(stored, 0) == 0, 10));
        Assert.Equal(held + 2, game.Server.Store.Find(BlitzHelper.currentUser.ID).keys[20]);
    }

    bool Restart()
    {
        StartSceneManager.RestartGame();
        return game.RunUntil(() => !game.InVillage(), 10) && game.RunUntil(() => game.InVillage(), 120);
    }
}
