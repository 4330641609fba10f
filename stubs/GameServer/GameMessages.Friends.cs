// The game server's friends (buddy.*), not rebuilt: friendships and open friend requests between the kept
// accounts, kept in ServerState. A player finds others by user id or name (searchForFriends) or among the
// accounts seen last (getRecommendedFriends), asks one (sendFriendRequest) and the other accepts or
// rejects; each side's list is limited by gsbindata Properties "buddy max friends" plus the highest VIP
// benefit MaxFriendCount his VIP points reach (VipBenefit, VipTier). Friend coins: a player sends each
// friend one coin a day (UTC); the friend collects what he was sent as the item named "Friend Coin"
// (gsbindata Item), one item a coin, kept in ServerState until collected.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class FriendshipRecord
    {
        public int userA;
        public int userB;
        public long since;
    }

    public class FriendRequestRecord
    {
        public int fromUserID;
        public int toUserID;
        public long ts;
    }

    public class FriendCoinRecord
    {
        public int fromUserID;
        public int toUserID;
        public long sentAt;
        public bool collected;
    }

    public partial class ServerState
    {
        public List<FriendshipRecord> friendships = new List<FriendshipRecord>();
        public List<FriendRequestRecord> friendRequests = new List<FriendRequestRecord>();
        public List<FriendCoinRecord> friendCoins = new List<FriendCoinRecord>();
    }

    public partial class GameMessages
    {
        // How many of the accounts seen last are recommended.
        const int RecommendedFriends = 10;

        [Message("buddy.getFriends")]
        JObject GetFriends(JObject msg)
        {
            var answer = Ok();
            answer["friends"] = FriendsOf(P);
            return answer;
        }

        [Message("buddy.getFriendRequests")]
        JObject GetFriendRequests(JObject msg)
        {
            var answer = Ok();
            answer["friendRequests"] = RequestsTo(P);
            return answer;
        }

        // The friends menu's data at once: friends, requests, recommendations and the friends' hero requests.
        [Message("buddy.getFriendshipData")]
        JObject GetFriendshipData(JObject msg)
        {
            var answer = RequestedUnitsAnswer(1);
            answer["friends"] = FriendsOf(P);
            answer["friendRequests"] = RequestsTo(P);
            answer["friendSearchResults"] = Recommended();
            return answer;
        }

        [Message("buddy.getRecommendedFriends")]
        JObject GetRecommendedFriends(JObject msg)
        {
            var answer = Ok();
            answer["friendSearchResults"] = Recommended();
            return answer;
        }

        // By user id, or by a part of the name (any case); the searching player himself is among the results
        // when he matches (the menu leaves him out).
        [Message("buddy.searchForFriends")]
        JObject SearchForFriends(JObject msg)
        {
            int userID = (int?)msg["friendUserID"] ?? 0;
            string name = ((string)msg["friendUserName"] ?? string.Empty).Trim();
            var found = Store.Players.Where(p => p.userID == userID || (name.Length > 0 && (p.username ?? string.Empty).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0));
            var answer = Ok();
            answer["friendSearchResults"] = new JArray(found.Select(p => FriendJson(p, null)));
            return answer;
        }

        [Message("buddy.sendFriendRequest")]
        JObject SendFriendRequest(JObject msg)
        {
            Player other = Store.Find((int?)msg["friendUserID"] ?? 0);
            if (other == null || other.userID == P.userID)
            {
                return Fail("no other player " + msg["friendUserID"]);
            }
            if (Friendship(P, other) != null)
            {
                return Fail(other.username + " is already a friend");
            }
            if (FriendCount(P) >= MaxFriends(P))
            {
                return Fail("the friend list is full");
            }
            if (!Store.State.friendRequests.Any(r => r.fromUserID == P.userID && r.toUserID == other.userID))
            {
                Store.State.friendRequests.Add(new FriendRequestRecord { fromUserID = P.userID, toUserID = other.userID, ts = PlayerStore.Now() });
            }
            return Ok();
        }

        [Message("buddy.acceptFriendRequest")]
        JObject AcceptFriendRequest(JObject msg)
        {
            int from = (int?)msg["friendUserID"] ?? 0;
            Player other = Store.Find(from);
            if (other == null || !Store.State.friendRequests.Any(r => r.fromUserID == from && r.toUserID == P.userID))
            {
                return Fail("no friend request from user " + from);
            }
            if (FriendCount(P) >= MaxFriends(P) || FriendCount(other) >= MaxFriends(other))
            {
                return Fail("a friend list is full");
            }
            DropRequests(P.userID, from);
            if (Friendship(P, other) == null)
            {
                Store.State.friendships.Add(new FriendshipRecord { userA = from, userB = P.userID, since = PlayerStore.Now() });
            }
            var answer = Ok();
            answer["newFriendsList"] = new JArray(FriendJson(other, Friendship(P, other)));
            return answer;
        }

        [Message("buddy.rejectFriendRequest")]
        JObject RejectFriendRequest(JObject msg)
        {
            int from = (int?)msg["friendUserID"] ?? 0;
            if (Store.State.friendRequests.RemoveAll(r => r.fromUserID == from && r.toUserID == P.userID) == 0)
            {
                return Fail("no friend request from user " + from);
            }
            return Ok();
        }

        [Message("buddy.rejectAllFriendRequests")]
        JObject RejectAllFriendRequests(JObject msg)
        {
            Store.State.friendRequests.RemoveAll(r => r.toUserID == P.userID);
            return Ok();
        }

        [Message("buddy.removeFriend")]
        JObject RemoveFriend(JObject msg)
        {
            Player other = Store.Find((int?)msg["friendUserID"] ?? 0);
            FriendshipRecord f = other == null ? null : Friendship(P, other);
            if (f == null)
            {
                return Fail("user " + msg["friendUserID"] + " is not a friend");
            }
            Store.State.friendships.Remove(f);
            return Ok();
        }

        // ---- friend coins

        [Message("buddy.sendFriendCoin")]
        JObject SendFriendCoin(JObject msg)
        {
            Player other = Store.Find((int?)msg["friendUserID"] ?? 0);
            if (other == null || Friendship(P, other) == null)
            {
                return NotAFriend(msg);
            }
            if (!CoinSendable(P, other))
            {
                return Fail("a coin was sent to " + other.username + " today");
            }
            SendCoin(P, other);
            return Ok();
        }

        [Message("buddy.sendAllFriendCoins")]
        JObject SendAllFriendCoins(JObject msg)
        {
            foreach (Player other in FriendPlayers(P).Where(o => CoinSendable(P, o)).ToList())
            {
                SendCoin(P, other);
            }
            return Ok();
        }

        [Message("buddy.collectFriendCoin")]
        JObject CollectFriendCoin(JObject msg)
        {
            Player other = Store.Find((int?)msg["friendUserID"] ?? 0);
            if (other == null || Friendship(P, other) == null)
            {
                return NotAFriend(msg);
            }
            var coins = Store.State.friendCoins.Where(c => c.toUserID == P.userID && c.fromUserID == other.userID && !c.collected).ToList();
            if (coins.Count == 0)
            {
                return Fail("no coin from " + other.username + " to collect");
            }
            return CollectCoins(coins);
        }

        [Message("buddy.collectAllFriendCoins")]
        JObject CollectAllFriendCoins(JObject msg)
        {
            var friends = new HashSet<int>(FriendPlayers(P).Select(o => o.userID));
            return CollectCoins(Store.State.friendCoins.Where(c => c.toUserID == P.userID && friends.Contains(c.fromUserID) && !c.collected).ToList());
        }

        // A message about one who is no longer a friend names him in friendsToRemove (FriendManager drops him).
        JObject NotAFriend(JObject msg)
        {
            var answer = Fail("user " + msg["friendUserID"] + " is not a friend");
            answer["friendsToRemove"] = new JArray((int?)msg["friendUserID"] ?? 0);
            return answer;
        }

        bool CoinSendable(Player from, Player to)
        {
            return !Store.State.friendCoins.Any(c => c.fromUserID == from.userID && c.toUserID == to.userID && c.sentAt / DaySeconds == DayNumber());
        }

        bool CoinCollectable(Player by, Player from)
        {
            return Store.State.friendCoins.Any(c => c.fromUserID == from.userID && c.toUserID == by.userID && !c.collected);
        }

        void SendCoin(Player from, Player to)
        {
            Store.State.friendCoins.Add(new FriendCoinRecord { fromUserID = from.userID, toUserID = to.userID, sentAt = PlayerStore.Now() });
        }

        JObject CollectCoins(List<FriendCoinRecord> coins)
        {
            var answer = Ok();
            if (coins.Count == 0)
            {
                return answer;
            }
            int coinItem = Rows("Item").Where(i => (string)i["name_id"] == "Friend Coin").Select(i => (int)i["id"]).FirstOrDefault();
            if (coinItem == 0)
            {
                return Fail("no Friend Coin item in the data");
            }
            coins.ForEach(c => c.collected = true);
            P.items[coinItem] = (P.items.TryGetValue(coinItem, out int have) ? have : 0) + coins.Count;
            answer["itemsAdded"] = new JArray(new JObject { ["itemID"] = coinItem, ["quantity"] = coins.Count });
            return answer;
        }

        // ---- helpers

        IEnumerable<Player> FriendPlayers(Player p)
        {
            return Store.State.friendships.Where(f => f.userA == p.userID || f.userB == p.userID)
                .Select(f => Store.Find(f.userA == p.userID ? f.userB : f.userA)).Where(o => o != null);
        }

        FriendshipRecord Friendship(Player a, Player b)
        {
            return Store.State.friendships.FirstOrDefault(f => (f.userA == a.userID && f.userB == b.userID) || (f.userA == b.userID && f.userB == a.userID));
        }

        int FriendCount(Player p)
        {
            return Store.State.friendships.Count(f => f.userA == p.userID || f.userB == p.userID);
        }

        int MaxFriends(Player p)
        {
            var tiers = Rows("VipTier").ToDictionary(t => (string)t["id"], t => (int?)t["requiredPoints"] ?? 0);
            int vip = Rows("VipBenefit").Where(b => (string)b["benefit"] == "MaxFriendCount"
                && (string.IsNullOrEmpty((string)b["vipTierID"]) || (tiers.TryGetValue((string)b["vipTierID"], out int points) && p.vipPoints >= points)))
                .Select(b => (int?)b["intVariable"] ?? 0).DefaultIfEmpty(0).Max();
            return (int)PropertyNumber("buddy max friends") + vip;
        }

        void DropRequests(int a, int b)
        {
            Store.State.friendRequests.RemoveAll(r => (r.fromUserID == a && r.toUserID == b) || (r.fromUserID == b && r.toUserID == a));
        }

        JArray FriendsOf(Player p)
        {
            return new JArray(FriendPlayers(p).Select(o => FriendJson(o, Friendship(p, o))));
        }

        JArray RequestsTo(Player p)
        {
            return new JArray(Store.State.friendRequests.Where(r => r.toUserID == p.userID).Select(r => Store.Find(r.fromUserID)).Where(o => o != null)
                .Select(o => new JObject { ["friend"] = FriendJson(o, null) }));
        }

        // The accounts seen last that are neither the player nor his friends.
        JArray Recommended()
        {
            return new JArray(Store.Players.Where(p => p.userID != P.userID && Friendship(P, p) == null)
                .OrderByDescending(p => p.lastSeen).Take(RecommendedFriends).Select(p => FriendJson(p, null)));
        }

        JObject FriendJson(Player p, FriendshipRecord f)
        {
            GuildRecord g = GuildOf(p);
            return new JObject
            {
                ["userID"] = p.userID, ["username"] = p.username, ["level"] = AccountLevel(p), ["lastActiveTS"] = p.lastSeen,
                ["avatarClassID"] = p.avatarClassID, ["guildId"] = p.guildID, ["guildName"] = g?.name ?? string.Empty, ["guildFlag"] = g?.flag ?? 0,
                ["vipPoints"] = p.vipPoints, ["elapsedSecsSinceFriends"] = f == null ? 0 : PlayerStore.Now() - f.since,
                // The coin flags are the asking player's (P) towards this friend.
                ["collectable"] = f != null && CoinCollectable(P, p), ["sendable"] = f != null && CoinSendable(P, p),
            };
        }
    }
}
