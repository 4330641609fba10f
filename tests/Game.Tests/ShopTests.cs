using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The shop from the village: a store item bought with the game's currency, an in-app purchase that the
// billing stand-in leaves unpaid until the test itself completes it (and that no craft gives), and a
// feature shop's refreshes.
[Collection("game")]
public class ShopTests
{
    readonly GameRun game;

    public ShopTests(GameRun game)
    {
        this.game = game;
    }

    GameServer.Player Player => game.Server.Store.Players.Single(p => p.userID == BlitzHelper.currentUser.userID);

    int ServerItems(int itemID) => Player.items.TryGetValue(itemID, out int n) ? n : 0;

    static listItem_Shop ShopItem(int storeItemID) => Object.FindObjectsOfType<listItem_Shop>().FirstOrDefault(i => i.m_StoreObj != null && i.m_StoreObj.ID == storeItemID);

    void CloseMenus()
    {
        VillageManager.Instance.CloseAllMenus();
        game.RunUntil(() => !VillageManager.Instance.IsAnyMenuOpen(), 5);
    }

    // A summon key (store item 202) for 20 crowns from the shop's packs: the confirm menu's buy sends
    // store.buyNonIAPItem, which takes the crowns and gives the key, on the server and in the game.
    [Fact]
    public void A_store_item_bought_with_crowns_takes_them_and_gives_the_item()
    {
        Assert.True(game.ToVillage());
        long crowns = Player.currency[1];
        int keys = ServerItems(8001);

        VillageManager.Instance.ButtonShopPacks();
        Assert.True(game.RunUntil(() => ShopItem(202) != null, 10));
        game.RunUntil(() => false, 1.5); // the daily hero deals' reveal locks the shop's taps for 1.3 s
        ShopItem(202).Button_buy();
        menu_ShopBuyConfirm confirm = VillageManager.Instance.GetMenu<menu_Shop>().GetConfirmMenu();
        Assert.Equal(202, confirm.selectedStoreObj.ID);
        confirm.ButtonOk();
        Assert.True(game.RunUntil(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence), 10));

        Assert.Equal(crowns - 20, Player.currency[1]);
        Assert.Equal(keys + 1, ServerItems(8001));
        Assert.Equal(crowns - 20, BlitzHelper.currentUser.currency[1]);
        Assert.Equal(keys + 1, BlitzHelper.currentUser.items[8001]);
        CloseMenus();
    }

    // The starter pack (IAP and store item 204): the player's purchase ends unpaid in the code's failure
    // popup and gives nothing; only the store's completed purchase (a receipt it signed) gives the pack's
    // items and VIP points, once; a receipt the store did not issue and dev.buyIAP give nothing.
    [Fact]
    public void An_in_app_purchase_gives_its_contents_only_when_the_store_completed_it()
    {
        Assert.True(game.ToVillage());
        int keys = ServerItems(8001);
        int vip = Player.vipPoints;

        VillageManager.Instance.ButtonShopCurrencies();
        Assert.True(game.RunUntil(() => ShopItem(204) != null, 10));
        ShopItem(204).Button_buy();
        GenericPopup popup = Object.FindObjectOfType<GenericPopup>();
        Assert.Contains(popup.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text == I2.Loc.ScriptLocalization.TXT_UI_Options_PurchaseIssue);
        GameRun.Press(popup.transform, "m_OkayButton");
        game.RunUntil(() => false, 1);
        Assert.Equal(keys, ServerItems(8001));

        UnityPurchasing.CompletePurchaseForTest("starter_pack", "test-transaction-1");
        Assert.True(game.RunUntil(() => Player.iapTransactions.Contains("test-transaction-1"), 10));
        Assert.Equal(keys + 3, ServerItems(8001));
        Assert.Equal(vip + 50, Player.vipPoints);
        Assert.True(game.RunUntil(() => BlitzHelper.currentUser.items[8001] == keys + 3, 5));
        Assert.Equal(vip + 50, Singleton<VipManager>.Instance.VipPoints);

        // The same transaction again stays pending at the store (the server refuses it).
        UnityPurchasing.CompletePurchaseForTest("starter_pack", "test-transaction-1");
        Assert.True(game.RunUntil(() => UnityPurchasing.IsPendingForTest("starter_pack"), 10));
        ServerObjects.ServerObj_Response forged = null, dev = null;
        ServerManager.Instance.SendMSG_buyIAP("starter_pack", "{\"Store\":\"StandInStore\",\"TransactionID\":\"t2\"}", "t2", r => forged = r);
        ServerManager.Instance.SendMSG_buyIAPDev(204, r => dev = r);
        Assert.True(game.RunUntil(() => forged != null && dev != null, 10));
        Assert.False(forged.success);
        Assert.False(dev.success);
        Assert.Equal(keys + 3, ServerItems(8001));
        Assert.Equal(new[] { "test-transaction-1" }, Player.iapTransactions);

        // The refusals showed the code's disconnection popup; its okay restarts the game, so it is closed here.
        popup.Close();
        CloseMenus();
    }

    // The starter pack's recipe (204, an in-app product's) asked of village.craft three times: refused
    // with the server's reason, and nothing given or taken, on the server or in the game.
    [Fact]
    public void The_craft_refuses_an_in_app_product_s_recipe()
    {
        Assert.True(game.ToVillage());
        int keys = ServerItems(8001), gems = ServerItems(5001);
        long crowns = Player.currency[1];

        ServerObjects.ServerObj_Response answer = null;
        ServerManager.Instance.SendMSG_villageCraft(204, "test", processedCallback: r => answer = r, qty: 3);
        Assert.True(game.RunUntil(() => answer != null, 10));
        Assert.False(answer.success);
        Assert.Contains("in-app product", answer.error);
        Assert.Equal((keys, gems, crowns), (ServerItems(8001), ServerItems(5001), Player.currency[1]));
        Assert.Equal(keys, BlitzHelper.currentUser.items[8001]);

        // The refusal showed the code's disconnection popup; its okay restarts the game, so it is closed here.
        Object.FindObjectOfType<GenericPopup>().Close();
        CloseMenus();
    }

    // The tower shop (shop.getShop, freeRefresh, purchaseRefresh): a new shop has its free refresh, which
    // then waits for the shop's period; a paid refresh takes the shop's crown cost.
    [Fact]
    public void A_feature_shop_refreshes_free_once_a_period_then_for_crowns()
    {
        Assert.True(game.ToVillage());
        FeatureShopManager shops = Singleton<FeatureShopManager>.Instance;
        FeatureShopData shop = null;
        shops.GetShopData("tower_shop", s => shop = s);
        Assert.True(game.RunUntil(() => shop != null, 10));
        Assert.True(GameRun.ByTheClock(() => shop.FreeRefreshAvailable));

        bool refreshed = false;
        shops.FreeRefresh("tower_shop", () => refreshed = true);
        Assert.True(game.RunUntil(() => refreshed, 10));
        Assert.False(shop.FreeRefreshAvailable);

        long crowns = Player.currency[1];
        refreshed = false;
        shops.PurchaseRefresh("tower_shop", () => refreshed = true);
        Assert.True(game.RunUntil(() => refreshed, 10));
        Assert.Equal(crowns - GSStaticData<GSShop>.ByID("tower_shop").RefreshCrownCost, Player.currency[1]);
        Assert.Equal(Player.currency[1], BlitzHelper.currentUser.currency[1]);
        Assert.Equal(Player.featureShops["tower_shop"].slots.Select(x => x.shopItemID), Enumerable.Range(0, shop.TotalSlots).Select(i => shop.GetSlot(i).ShopItemID));
    }

    // A reached VIP tier's reward (VipReward: its multipurpose items) is collected once through VipManager; a
    // second collect of it and an unreached tier's are refused by the manager's own check (nothing sent) and by
    // the server. Then a reward collected on another device, which an answer brings while the VIP tab's collection
    // plays: the manager refuses it (a null answer) and the collection ends after the tap, its input blocker released.
    [Fact]
    public void A_reached_vip_tier_s_reward_is_collected_once()
    {
        Assert.True(game.ToVillage());
        VipManager vip = Singleton<VipManager>.Instance;
        ServerObjects.ServerObj_Response answer = null;
        ServerManager.Instance.SendMSG_GiveVipPoints(50 - vip.VipPoints, r => answer = r);
        Assert.True(game.RunUntil(() => answer != null && vip.VipPoints == 50, 10));
        int exp = ServerItems(5001);

        answer = null;
        vip.CollectReward("vip_tier_1", r => answer = r);
        Assert.True(game.RunUntil(() => answer != null, 10));
        Assert.True(answer.success);
        Assert.Equal(exp + 5, ServerItems(5001));
        Assert.Equal(exp + 5, BlitzHelper.currentUser.items[5001]);
        Assert.True(vip.IsRewardCollected("vip_tier_1"));

        foreach (string id in new[] { "vip_tier_1", "vip_tier_2" })
        {
            answer = new ServerObjects.ServerObj_Response();
            vip.CollectReward(id, r => answer = r);
            Assert.Null(answer);
            var refused = new ServerClient(Player.sessionID).Send(new Newtonsoft.Json.Linq.JObject { ["cmd"] = "vip.collectReward", ["rewardID"] = id });
            Assert.False((bool)refused["success"]);
        }
        Assert.Equal(exp + 5, ServerItems(5001));
        Assert.Equal(new[] { "vip_tier_1" }, Player.vipCollectedRewards);

        answer = null;
        if (!vip.VipData.CollectedFreeVipPoints)
            ServerManager.Instance.SendMSG_GiveFreeVipPoints(r => answer = r); // or the tab plays the free points' story
        game.RunUntil(() => answer != null, 10);
        answer = null;
        ServerManager.Instance.SendMSG_GiveVipPoints(100 - vip.VipPoints, r => answer = r);
        Assert.True(game.RunUntil(() => answer != null && vip.VipPoints == 100, 10));
        Player.vipCollectedRewards.Add("vip_tier_2"); // as the other device's collect left it (its items aside, which the guild's donation counts)
        VillageManager.Instance.ButtonShop();
        Assert.True(game.RunUntil(() => Object.FindObjectOfType<menu_Shop>() != null, 10));
        game.RunUntil(() => false, 1.5); // the daily hero deals' reveal
        Object.FindObjectOfType<menu_Shop>().ButtonTabClicked(5);
        ServerManager.Instance.SendMSG_GiveVipPoints(0, r => { });
        Assert.True(game.RunUntil(() => { StandIn.Tap(); return !Singleton<LoadingManager>.Instance.IsLoading(); }, 20));
        Assert.True(vip.IsRewardCollected("vip_tier_2"));
        CloseMenus();
    }
}
