using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using ServerObjects;
using Xunit;

// Friends and a borrowed hero with the server stand-in: a second account (through the server's own messages, as a
// second game sends them) finds the player and asks him; he accepts through FriendManager, the friend shares a
// hero, and the player borrows it in the tower hero picker (the borrowing menu) and fights the floor with it; the
// borrow is kept, and the friend's heroes wait out their cooldown (the server refuses a second borrow).
[Collection("game")]
public class FriendTests
{
    readonly GameRun game;

    public FriendTests(GameRun game)
    {
        this.game = game;
    }

    [Fact]
    public void A_friend_found_asked_and_accepted_lends_a_hero_for_a_tower_floor()
    {
        Assert.True(game.ToVillage());
        var store = game.Server.Store;
        int me = BlitzHelper.currentUser.ID;
        using var http = new HttpClient();
        JObject created = Send(http, null, new JObject { ["cmd"] = "user.create" }, out _);
        int other = (int)created["userID"];
        Send(http, null, new JObject { ["cmd"] = "user.login", ["userID"] = other, ["pass"] = created["pass"] }, out string session);

        JObject found = Send(http, session, new JObject { ["cmd"] = "buddy.searchForFriends", ["friendUserID"] = 0, ["friendUserName"] = BlitzHelper.currentUser.GetUsername() }, out _);
        Assert.Contains(found["friendSearchResults"], f => (int)f["userID"] == me);
        Assert.False((bool)Send(http, session, new JObject { ["cmd"] = "buddy.sendFriendRequest", ["friendUserID"] = other }, out _)["success"]);
        Assert.True((bool)Send(http, session, new JObject { ["cmd"] = "buddy.sendFriendRequest", ["friendUserID"] = me }, out _)["success"]);

        bool done = false;
        FriendManager.Instance.GetFriendRequests(() => done = true);
        Assert.True(game.RunUntil(() => done, 10) && FriendManager.Instance.IsRequestPending(other));
        done = false;
        FriendManager.Instance.AcceptFriendRequest(other, () => done = true, 1);
        Assert.True(game.RunUntil(() => done, 10) && FriendManager.Instance.IsUserFriend(other));
        Assert.Contains(store.State.friendships, f => (f.userA == other && f.userB == me) || (f.userA == me && f.userB == other));

        // The strongest hero of the player's own (the picker's first) fights beside a hero of another class.
        var own = BlitzHelper.currentUser.units.Values.OrderByDescending(u => u.displayPower).First();
        var lent = store.Find(other).units.First(u => u.Value.classID != own.classID);
        Assert.True((bool)Send(http, session, new JObject { ["cmd"] = "unit_borrowing.batchShareUnits", ["userType"] = 1,
            ["units"] = new JArray(new JObject { ["slot"] = 0, ["unitID"] = lent.Key }) }, out _)["success"]);
        SharedUnit[] shared = null;
        UnitBorrowingManager.Instance.GetFriendSharedUnits(null, units => shared = units);
        Assert.True(game.RunUntil(() => shared != null, 10));
        Assert.Contains(shared, s => s.UserID == other && s.UnitID == lent.Key);

        int floor = TowerManager.Instance.CurrentFloorIndex;
        VillageManager.Instance.ButtonTower();
        var tower = VillageManager.Instance.GetMenu<menu_Tower>();
        Assert.True(game.RunUntil(() => tower.isActiveAndEnabled, 5));
        tower.ButtonBattle();
        var picker = tower.GetComponentInChildren<subMenu_TowerHeroPicker>();
        picker.BorrowHero(CharacterRestriction.FromClassID(lent.Value.classID), 5);
        var borrowing = VillageManager.Instance.GetMenu<menu_UnitBorrowing>();
        bool pressed = false;
        Assert.True(game.RunUntil(() => pressed = pressed || (borrowing.isActiveAndEnabled && GameRun.Press(borrowing.transform, "m_BorrowButton")), 5));
        picker.ButtonUnitSelected(own, 0);
        Assert.Contains(lent.Key, picker.GetSelectedUnits());
        picker.ButtonFight();
        Assert.True(game.RunUntil(() =>
        {
            if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION && !menu_BattleOptions.IsAutoBattleOn())
                GameRun.Press(BattleUIManager.Instance().transform, "m_AutoBattleButton");
            return UnityEngine.Object.FindObjectOfType<RewardSequencePVE>()?.isActiveAndEnabled == true;
        }, 120));
        Assert.Equal(floor + 1, store.Find(me).tower.floorIndex);
        Assert.Contains(store.Find(me).borrowedUnits, b => (int)b["borrowedUserID"] == other && (long)b["timestamp"] > 0);
        UnityEngine.Object.FindObjectOfType<RewardSequencePVE>().ButtonVillage();
        Assert.True(game.RunUntil(() => game.InVillage(), 60));

        // The friend's cooldown: the borrow shows, and the server lends nothing from him until it is over.
        BorrowedUnitData[] borrowed = null;
        UnitBorrowingManager.Instance.GetFriendsBorrowedUnitData(BorrowedUnitData.BorrowType.Tower, b => borrowed = b);
        Assert.True(game.RunUntil(() => borrowed != null, 10));
        Assert.False(UnitBorrowingManager.Instance.CanBorrowUnitFromUser(other, BorrowedUnitData.BorrowType.Tower, BorrowedUnitData.UserType.Friend));
        ServerObj_Response again = null;
        ServerManager.Instance.SendMSG_TowerBattleStart(TowerManager.Instance.MonthID, TowerManager.Instance.CurrentFloorIndex, new List<int> { own.unitID },
            new Dictionary<int, int> { [other] = lent.Key }, r => again = r);
        Assert.True(game.RunUntil(() => again != null, 10));
        Assert.False(again.success);
    }

    // A message to the server stand-in as ServerManager posts it (plain, the session in its header).
    static JObject Send(HttpClient http, string session, JObject msg, out string newSession)
    {
        string host = Environment.GetEnvironmentVariable("STANDIN_HOSTS").Split(',')[0].Split('=')[1];
        var request = new HttpRequestMessage(HttpMethod.Post, "http://" + host + "/game")
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["json"] = msg.ToString() }),
        };
        if (session != null)
            request.Headers.Add("X-DALNELIO-SESSIONID", session);
        HttpResponseMessage response = http.Send(request);
        newSession = response.Headers.TryGetValues("X-DALNELIO-SESSIONID", out var values) ? values.First() : null;
        return JObject.Parse(response.Content.ReadAsStringAsync().Result);
    }
}
