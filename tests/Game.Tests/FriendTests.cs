using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ServerObjects;
using Xunit;

// A borrowed hero with the server stand-in: a second account (its messages as its game sends them), a friend of
// the player, shares a hero; the player borrows it in the tower hero picker (the borrowing menu) and fights the
// floor with it. The borrow is kept, and the friend's heroes wait out their cooldown (a second borrow is refused).
[Collection("game")]
public class FriendTests
{
    readonly GameRun game;

    public FriendTests(GameRun game)
    {
        this.game = game;
    }

    [Fact]
    public void A_hero_shared_by_a_friend_is_borrowed_for_a_tower_floor_once_per_cooldown()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        int me = BlitzHelper.currentUser.ID;
        var client = new ServerClient();
        JObject created = client.Send(new JObject { ["cmd"] = "user.create" });
        int other = (int)created["userID"];
        client.Send(new JObject { ["cmd"] = "user.login", ["userID"] = other, ["pass"] = created["pass"] });
        store.State.friendships.Add(new GameServer.FriendshipRecord { userA = other, userB = me, since = GameServer.PlayerStore.Now() });
        // The tower floors ask for a class-2 hero: the friend shares his.
        int lent = store.Find(other).units.First(u => u.Value.classID == 2).Key;
        Assert.True((bool)client.Send(new JObject { ["cmd"] = "unit_borrowing.batchShareUnits", ["userType"] = 1,
            ["units"] = new JArray(new JObject { ["slot"] = 0, ["unitID"] = lent }) })["success"]);
        SharedUnit[] shared = null;
        UnitBorrowingManager.Instance.GetFriendSharedUnits(null, units => shared = units);
        Assert.True(game.RunUntil(() => shared != null, 10));

        int floor = TowerManager.Instance.CurrentFloorIndex;
        VillageManager.Instance.ButtonTower();
        var tower = VillageManager.Instance.GetMenu<menu_Tower>();
        Assert.True(game.RunUntil(() => tower.isActiveAndEnabled, 5));
        tower.ButtonBattle();
        var picker = tower.GetComponentInChildren<subMenu_TowerHeroPicker>();
        picker.BorrowHero(CharacterRestriction.FromClassID(2), 5);
        var borrowing = VillageManager.Instance.GetMenu<menu_UnitBorrowing>();
        bool pressed = false;
        Assert.True(game.RunUntil(() => pressed = pressed || (borrowing.isActiveAndEnabled && GameRun.Press(borrowing.transform, "m_BorrowButton")), 5));
        Assert.Contains(lent, picker.GetSelectedUnits());
        picker.ButtonFight();
        Assert.True(game.RunUntil(() =>
        {
            if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION && !menu_BattleOptions.IsAutoBattleOn())
                GameRun.Press(BattleUIManager.Instance().transform, "m_AutoBattleButton");
            return UnityEngine.Object.FindObjectOfType<RewardSequencePVE>()?.isActiveAndEnabled == true;
        }, 120));
        Assert.Equal(floor + 1, store.Find(me).tower.floorIndex);
        Assert.Contains(store.Find(me).borrowedUnits, b => (int)b["borrowedUserID"] == other);
        UnityEngine.Object.FindObjectOfType<RewardSequencePVE>().ButtonVillage();
        Assert.True(game.RunUntil(() => game.InVillage(), 60));

        // The menu offers no second borrow within the cooldown; the server refuses one too.
        JObject again = new ServerClient(store.Find(me).sessionID).Send(new JObject { ["cmd"] = "tower.battleStart", ["monthID"] = TowerManager.Instance.MonthID,
            ["floorIndex"] = TowerManager.Instance.CurrentFloorIndex, ["unitIDs"] = new JArray(), ["borrowedUnitIDs"] = new JObject { [other.ToString()] = lent } });
        Assert.False((bool)again["success"]);
        Assert.Contains("borrowed too recently", (string)again["error"]);
    }

    // Another account asks the player to be friends; the player accepts in the friends menu's requests tab, and
    // the two exchange friend coins (one a day each way; collected as the Friend Coin item).
    [Fact]
    public void A_friend_request_is_accepted_in_the_friends_menu_and_friend_coins_go_both_ways()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        int me = BlitzHelper.currentUser.ID;
        var client = new ServerClient();
        JObject created = client.Send(new JObject { ["cmd"] = "user.create" });
        int other = (int)created["userID"];
        client.Send(new JObject { ["cmd"] = "user.login", ["userID"] = other, ["pass"] = created["pass"] });
        Assert.True((bool)client.Send(new JObject { ["cmd"] = "buddy.sendFriendRequest", ["friendUserID"] = me })["success"]);

        bool done = false;
        FriendManager.Instance.GetFriendRequests(() => done = true);
        Assert.True(game.RunUntil(() => done && FriendManager.Instance.IsRequestPending(other), 10));
        // The first visit's conditional tutorial may close the menus: the menu is opened again.
        menu_Friends menu = null;
        Assert.True(game.RunUntil(() =>
        {
            menu = VillageManager.Instance.GetMenu<menu_Friends>();
            if (menu == null) VillageManager.Instance.ButtonFriends();
            return menu != null && menu.isActiveAndEnabled;
        }, 10));
        Assert.True(GameRun.Press(menu.transform, "m_RequestsButton.m_Button"));
        bool accepted = false;
        Assert.True(game.RunUntil(() => accepted = accepted || GameRun.Press(menu.transform, "m_AcceptFriendRequestButton"), 5));
        Assert.True(game.RunUntil(() => store.State.friendships.Any(f => f.userA == other && f.userB == me), 10));
        Assert.True(FriendManager.Instance.IsUserFriend(other));

        Assert.True((bool)client.Send(new JObject { ["cmd"] = "buddy.sendFriendCoin", ["friendUserID"] = me })["success"]);
        Assert.False((bool)client.Send(new JObject { ["cmd"] = "buddy.sendFriendCoin", ["friendUserID"] = me })["success"]);
        done = false;
        FriendManager.Instance.GetFriends(() => done = true);
        Assert.True(game.RunUntil(() => done, 10));
        FriendManager.Instance.TryGetFriend(other, out Friend friend);
        Assert.True(friend.CanCollectFriendCoin() && friend.CanSendFriendCoin());
        int coins = BlitzHelper.currentUser.items.TryGetValue(9851, out int c) ? c : 0;
        done = false;
        FriendManager.Instance.CollectFriendCoin(other, () => done = true);
        Assert.True(game.RunUntil(() => done, 10));
        Assert.Equal(coins + 1, BlitzHelper.currentUser.items[9851]);
        Assert.Equal(coins + 1, store.Find(me).items[9851]);
        done = false;
        FriendManager.Instance.SendFriendCoin(other, () => done = true);
        Assert.True(game.RunUntil(() => done, 10));
        Assert.Contains(store.State.friendCoins, f => f.fromUserID == me && f.toUserID == other && !f.collected);
        VillageManager.Instance.CloseAllMenus();
    }
}
