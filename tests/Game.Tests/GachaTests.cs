using System.Linq;
using Xunit;

[Collection("game")]
public class GachaTests
{
    readonly GameRun game;

    public GachaTests(GameRun game)
    {
        this.game = game;
    }

    // The harvest event's gacha box (store item 2601, three copies, 100 coins each) takes its price
    // and gives one of the copies left for each opening; after the last copy its purchase button is
    // off (it stayed on when the count was read before the last pull was counted).
    [Fact]
    public void A_gacha_box_gives_each_copy_once_and_is_shut_when_empty()
    {
        Assert.True(game.ToVillage());
        GameServer.Player player = game.Server.Store.Find(BlitzHelper.currentUser.ID);
        if (player.currency[(int)LocalUser.CurrencyEnum.coins] < 300)
        {
            player.currency[(int)LocalUser.CurrencyEnum.coins] = BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins] = 300; // the test's own purse
        }
        long coins = player.currency[(int)LocalUser.CurrencyEnum.coins];

        DB.StoreDB.OpenStoreMenu(DB.StoreDB.GetStoreItem(2601));
        var menu = VillageManager.Instance.GetMenu<menu_GachaBox>();
        Assert.True(game.RunUntil(() => menu.isActiveAndEnabled && menu.m_PullsRemainingText.text == "3", 10));
        for (int left = 3; left > 0; left--)
        {
            Assert.True(menu.m_PurchaseButton.interactable);
            menu.ButtonPurchase();
            Assert.True(game.RunUntil(() => VillageManager.Instance.GetMenu<RewardSequenceScreen>()?.isActiveAndEnabled == true, 10));
            game.RunUntil(() => false, 1); // the sequence set up
            VillageManager.Instance.GetMenu<RewardSequenceScreen>().BackgroundButtonPressed();
            Assert.True(game.RunUntil(() => menu.m_PullsRemainingText.text == (left - 1).ToString(), 10));
        }

        Assert.False(menu.m_PurchaseButton.interactable);
        Assert.Equal(coins - 300, player.currency[(int)LocalUser.CurrencyEnum.coins]);
        Assert.Equal(coins - 300, BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins]);
        Assert.Equal(new[] { 2, 1 }, new[] { "gacha_harvest_1", "gacha_harvest_2" }.Select(r => player.gachaPulls["gacha_harvest"][r]));
        menu.CloseMenu();
        Assert.True(game.RunUntil(() => !menu.isActiveAndEnabled, 5));
    }
}
