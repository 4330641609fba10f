// The game server's hero sharing (unit_borrowing.*): a player shares heroes in slots, to his friends or to
// his guildmates (userType 1 and 2), up to gsbindata Properties "max shared units"; he sees the shares of
// the accounts he is linked to that way and his own, and keeps what he borrowed and asked for. Friends are
// the friendships of buddy.* (GameMessages.Friends.cs), guildmates the members of his guild (guild.*). A
// tower battle borrows a friend's shared hero (BorrowUnits, from tower.battleStart): once per friend per
// cooldown (gsbindata UnitBorrowData by borrow and user type), which crowns refresh (its refreshCrownCost).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class SharedUnitRecord
    {
        public int unitID;
        public int userType;
        public int slot;
        public long shareTimestamp;
    }

    public partial class Player
    {
        public List<SharedUnitRecord> sharedUnits = new List<SharedUnitRecord>();
        public List<JObject> borrowedUnits = new List<JObject>();
        public List<JObject> requestedUnits = new List<JObject>();
    }

    public partial class GameMessages
    {
        [Message("unit_borrowing.getFriendSharedUnits")]
        JObject GetFriendSharedUnits(JObject msg)
        {
            return SharedUnitsAnswer(1);
        }

        [Message("unit_borrowing.getGuildSharedUnits")]
        JObject GetGuildSharedUnits(JObject msg)
        {
            return SharedUnitsAnswer(2);
        }

        [Message("unit_borrowing.shareUnit")]
        JObject ShareUnit(JObject msg)
        {
            var error = Share((int)msg["userType"], new[] { ((int)msg["slot"], (int)msg["unitID"]) }, false);
            return error != null ? Fail(error) : SharedUnitsAnswer((int)msg["userType"]);
        }

        [Message("unit_borrowing.batchShareUnits")]
        JObject BatchShareUnits(JObject msg)
        {
            var units = (msg["units"] as JArray ?? Arr()).Select(u => ((int)u["slot"], (int)u["unitID"])).ToArray();
            var error = Share((int)msg["userType"], units, true);
            return error != null ? Fail(error) : SharedUnitsAnswer((int)msg["userType"]);
        }

        [Message("unit_borrowing.getBorrowedUnits")]
        JObject GetBorrowedUnits(JObject msg)
        {
            int borrowType = (int?)msg["borrowType"] ?? 0, userType = (int?)msg["userType"] ?? 0;
            var answer = Ok();
            answer["unitBorrowing"] = new JObject
            {
                ["maxSharedUnits"] = MaxSharedUnits(),
                ["borrowedUnitData"] = Arr(P.borrowedUnits.Where(b => (int)b["borrowType"] == borrowType && (int)b["userType"] == userType)),
            };
            return answer;
        }

        // A request for a hero (the restriction the game sends) is kept for the accounts linked to the player.
        [Message("unit_borrowing.requestUnit")]
        JObject RequestUnit(JObject msg)
        {
            int userType = (int)msg["userType"];
            JToken restriction = msg["restriction"] ?? new JObject();
            P.requestedUnits.RemoveAll(r => (int)r["userType"] == userType);
            P.requestedUnits.Add(new JObject
            {
                ["userID"] = P.userID, ["userType"] = userType, ["classID"] = restriction["classID"] ?? 0,
                ["affinity"] = restriction["affinity"], ["rarity"] = restriction["rarity"] ?? 0, ["race"] = restriction["race"], ["ts"] = DateTimeOffset.FromUnixTimeSeconds(PlayerStore.Now()).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss"),
            });
            return Ok();
        }

        [Message("unit_borrowing.getFriendRequestedUnits")]
        JObject GetFriendRequestedUnits(JObject msg)
        {
            return RequestedUnitsAnswer(1);
        }

        [Message("unit_borrowing.getGuildRequestedUnits")]
        JObject GetGuildRequestedUnits(JObject msg)
        {
            return RequestedUnitsAnswer(2);
        }

        // Crowns end a borrow's cooldown early.
        [Message("unit_borrowing.refreshBorrowedUnit")]
        JObject RefreshBorrowedUnit(JObject msg)
        {
            int lender = (int?)msg["borrowedUserID"] ?? 0, borrowType = (int?)msg["borrowType"] ?? 0, userType = (int?)msg["userType"] ?? 0;
            JObject borrow = Borrowed(borrowType, userType, lender);
            JToken row = BorrowData(borrowType, userType);
            if (borrow == null || row == null || (long)borrow["timestamp"] + (int)row["cooldownPeriod"] <= PlayerStore.Now())
            {
                return Fail("no borrow from user " + lender + " waits");
            }
            int cost = (int)row["refreshCrownCost"];
            if ((P.currency.TryGetValue(1, out long crowns) ? crowns : 0) < cost)
            {
                return Fail("not enough crowns");
            }
            P.currency[1] = crowns - cost;
            borrow["timestamp"] = 0;
            var answer = Ok();
            answer["unitBorrowing"] = new JObject { ["maxSharedUnits"] = MaxSharedUnits(), ["borrowedUnitData"] = Arr(borrow) };
            answer["currency"] = JObject.FromObject(P.currency);
            return answer;
        }

        // The heroes a battle borrows ({lender's user id: unit id}): each a friend's hero shared with friends,
        // his cooldown over; each borrow is kept with its time. Null, or why one can't be borrowed.
        string BorrowUnits(JObject borrowed, int borrowType)
        {
            const int friend = 1;
            var lent = (borrowed ?? new JObject()).Properties().Select(b => (lender: Store.Find(int.Parse(b.Name)), unitID: (int)b.Value)).ToList();
            JToken row = BorrowData(borrowType, friend);
            foreach (var (lender, unitID) in lent)
            {
                if (lender == null || Friendship(P, lender) == null || !lender.sharedUnits.Any(s => s.userType == friend && s.unitID == unitID) || !lender.units.ContainsKey(unitID))
                {
                    return "hero " + unitID + " is not shared by a friend";
                }
                JObject last = Borrowed(borrowType, friend, lender.userID);
                if (row == null || (last != null && (long)last["timestamp"] + (int)row["cooldownPeriod"] > PlayerStore.Now()))
                {
                    return "a hero of " + lender.username + " was borrowed too recently";
                }
            }
            foreach (var (lender, unitID) in lent)
            {
                P.borrowedUnits.Remove(Borrowed(borrowType, friend, lender.userID));
                P.borrowedUnits.Add(new JObject { ["borrowType"] = borrowType, ["userType"] = friend, ["borrowedUserID"] = lender.userID, ["timestamp"] = PlayerStore.Now() });
            }
            return null;
        }

        // ---- helpers

        // The accounts a player shares with: himself, his friends (1) and the members of his guild as guildmates (2).
        bool SharesWith(Player a, Player b, int userType)
        {
            return a.userID == b.userID || (userType == 1 && Friendship(a, b) != null) || (userType == 2 && a.guildID != 0 && a.guildID == b.guildID);
        }

        JObject Borrowed(int borrowType, int userType, int lender)
        {
            return P.borrowedUnits.FirstOrDefault(b => (int)b["borrowType"] == borrowType && (int)b["userType"] == userType && (int)b["borrowedUserID"] == lender);
        }

        JToken BorrowData(int borrowType, int userType)
        {
            return Rows("UnitBorrowData").FirstOrDefault(r => (int)r["borrowType"] == borrowType && (int)r["userType"] == userType);
        }

        int MaxSharedUnits()
        {
            return (int)PropertyNumber("max shared units");
        }

        // Heroes put in slots (unit id 0: the slot emptied); a batch replaces all the shares of that user type.
        // A hero that stays in its slot keeps its share time.
        string Share(int userType, IEnumerable<(int slot, int unitID)> units, bool batch)
        {
            var list = units.ToList();
            foreach (var (slot, unitID) in list)
            {
                if (userType < 1 || userType > 2 || slot < 0 || slot >= MaxSharedUnits() || (unitID != 0 && !P.units.ContainsKey(unitID)))
                {
                    return "cannot share hero " + unitID + " in slot " + slot;
                }
            }
            var before = P.sharedUnits.Where(s => s.userType == userType).ToList();
            P.sharedUnits.RemoveAll(s => batch && s.userType == userType);
            foreach (var (slot, unitID) in list)
            {
                P.sharedUnits.RemoveAll(s => s.userType == userType && (s.slot == slot || s.unitID == unitID));
                if (unitID != 0)
                {
                    long since = before.FirstOrDefault(s => s.slot == slot && s.unitID == unitID)?.shareTimestamp ?? PlayerStore.Now();
                    P.sharedUnits.Add(new SharedUnitRecord { unitID = unitID, userType = userType, slot = slot, shareTimestamp = since });
                }
            }
            return null;
        }

        JObject SharedUnitsAnswer(int userType)
        {
            var shared = new JObject();
            // A user with no shares is left out: the game reads an empty list ("[]") as none.
            foreach (Player p in Store.Players.Where(p => SharesWith(P, p, userType) && p.sharedUnits.Any(s => s.userType == userType)))
            {
                shared[p.userID.ToString()] = Arr(p.sharedUnits.Where(s => s.userType == userType && p.units.ContainsKey(s.unitID)).Select(s => new JObject
                {
                    ["userID"] = p.userID, ["username"] = p.username, ["level"] = AccountLevel(p), ["vipPoints"] = p.vipPoints, ["avatarID"] = p.avatarClassID,
                    ["guildID"] = p.guildID, ["guildName"] = GuildOf(p)?.name ?? string.Empty, ["guildFlag"] = GuildOf(p)?.flag ?? -1, ["userType"] = userType, ["slot"] = s.slot, ["unitID"] = s.unitID,
                    ["classID"] = p.units[s.unitID].classID, ["exp"] = p.units[s.unitID].exp, ["rank"] = p.units[s.unitID].rank,
                    ["unitKeys"] = JObject.FromObject(p.units[s.unitID].unitKeys), ["upgrades"] = UpgradesJson(p, s.unitID), ["shareTimestamp"] = s.shareTimestamp,
                }));
            }
            var answer = Ok();
            answer["unitBorrowing"] = new JObject { ["maxSharedUnits"] = MaxSharedUnits(), ["sharedUnits"] = shared };
            return answer;
        }

        JObject RequestedUnitsAnswer(int userType)
        {
            var answer = Ok();
            answer["unitBorrowing"] = new JObject
            {
                ["maxSharedUnits"] = MaxSharedUnits(),
                ["requestedUnits"] = Arr(Store.Players.Where(p => p.userID != P.userID && SharesWith(P, p, userType))
                    .SelectMany(p => p.requestedUnits.Where(r => (int)r["userType"] == userType))),
            };
            return answer;
        }
    }
}
