using Xunit;

[Collection("game")]
public class AdTests
{
    readonly GameRun game;

    public AdTests(GameRun game)
    {
        this.game = game;
    }

    // The village's ad button opens the ad viewer; its watch button shows a rewarded video (the ad stand-in plays
    // it to its end), whose reward path sends ads.watchAd: the server counts one view of the "village" unit and
    // gives the unit's reward from its data (crowns, coins, an item), which the game shows and keeps;
    // once only, though the ads were set up again first as another login does.
    [Fact]
    public void A_village_ad_watched_gives_its_reward()
    {
        Assert.True(game.ToVillage());
        // What each login does (LoginManager -> InitAdManager), here on the same AdManager (a restart makes a new one).
        ServerManager.Instance.InitAdManager();
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        GSAdUnit unit = GSAdUnit.ByID("village");
        int watched = player.adViews.TryGetValue("village", out var views) ? views.watched : 0;
        int left = AdUnitManager.Instance.GetRemainingWatchCount("village");
        Assert.True(left > 0);
        long crowns = player.currency[(int)LocalUser.CurrencyEnum.crowns], coins = player.currency[(int)LocalUser.CurrencyEnum.coins];
        int exp = player.items.TryGetValue(5001, out int e) ? e : 0;

        UnityEngine.Object.FindObjectOfType<AdMobButton>().OnClick();
        menu_AdMobViewer viewer = null;
        Assert.True(game.RunUntil(() => (viewer = VillageManager.Instance.GetMenu<menu_AdMobViewer>())?.isActiveAndEnabled == true, 5));
        viewer.ShowAd();
        Assert.True(game.RunUntil(() => VillageManager.Instance.GetMenu<RewardSequenceScreen>()?.isActiveAndEnabled == true, 10));

        Assert.Equal(watched + 1, player.adViews["village"].watched);
        Assert.Equal(left - 1, AdUnitManager.Instance.GetRemainingWatchCount("village"));
        Assert.Equal(crowns + unit.RewardCrowns, player.currency[(int)LocalUser.CurrencyEnum.crowns]);
        Assert.Equal(coins + unit.RewardCoins, player.currency[(int)LocalUser.CurrencyEnum.coins]);
        Assert.Equal(exp + 1, player.items[5001]);
        Assert.Equal(player.currency[(int)LocalUser.CurrencyEnum.coins], BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins]);
        Assert.Equal(player.items[5001], BlitzHelper.currentUser.items[5001]);

        // The cards are skipped, then the summary of the three is tapped away.
        game.RunUntil(() => false, 1); // the sequence set up
        VillageManager.Instance.GetMenu<RewardSequenceScreen>().SkipButtonPressed();
        Assert.True(game.RunUntil(() =>
        {
            VillageManager.Instance.GetMenu<RewardSequenceScreen>()?.BackgroundButtonPressed();
            return VillageManager.Instance.GetMenu<RewardSequenceScreen>() == null;
        }, 10));
        game.RunUntil(() => { VillageManager.Instance.CloseAllMenus(); return false; }, 2);
    }
}
