// The game server's hero sharing (unit_borrowing.*): a player shares heroes in slots, to his friends or to
// his guildmates (userType 1 and 2), up to gsbindata Properties "max shared units"; he sees the shares of
// the accounts he is linked to that way and his own, and keeps what he borrowed and asked for. Guildmates
// are the members of his guild (guild.*); the kept accounts hold no friendships (buddy.* answers none).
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
            var error = Share((int)msg["userType"], new[] { ((int)msg["slot"], (int)msg["unitID"]) });
            return error != null ? Fail(error) : SharedUnitsAnswer((int)msg["userType"]);
        }

        [Message("unit_borrowing.batchShareUnits")]
        JObject BatchShareUnits(JObject msg)
        {
            var units = (msg["units"] as JArray ?? Arr()).Select(u => ((int)u["slot"], (int)u["unitID"])).ToArray();
            var error = Share((int)msg["userType"], units);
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
                ["affinity"] = restriction["affinity"], ["rarity"] = restriction["rarity"] ?? 0, ["race"] = restriction["race"], ["ts"] = PlayerStore.Now(),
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

        [Message("unit_borrowing.refreshBorrowedUnit")]
        JObject RefreshBorrowedUnit(JObject msg)
        {
            return Fail("no hero borrowed from user " + msg["borrowedUserID"]);
        }

        // ---- helpers

        // The accounts a player shares with: himself, and the members of his guild as guildmates (2).
        static bool SharesWith(Player a, Player b, int userType)
        {
            return a.userID == b.userID || (userType == 2 && a.guildID != 0 && a.guildID == b.guildID);
        }

        int MaxSharedUnits()
        {
            return (int)PropertyNumber("max shared units");
        }

        string Share(int userType, IEnumerable<(int slot, int unitID)> units)
        {
            foreach (var (slot, unitID) in units)
            {
                if (userType < 1 || userType > 2 || slot < 0 || slot >= MaxSharedUnits() || !P.units.ContainsKey(unitID))
                {
                    return "cannot share hero " + unitID + " in slot " + slot;
                }
                P.sharedUnits.RemoveAll(s => s.userType == userType && (s.slot == slot || s.unitID == unitID));
                P.sharedUnits.Add(new SharedUnitRecord { unitID = unitID, userType = userType, slot = slot, shareTimestamp = PlayerStore.Now() });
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
                    ["userID"] = p.userID, ["username"] = p.username, ["level"] = AccountLevel(p), ["vipPoints"] = 0, ["avatarID"] = p.avatarClassID,
                    ["guildID"] = p.guildID, ["guildName"] = GuildOf(p)?.name ?? string.Empty, ["guildFlag"] = GuildOf(p)?.flag ?? -1, ["userType"] = userType, ["slot"] = s.slot, ["unitID"] = s.unitID,
                    ["classID"] = p.units[s.unitID].classID, ["exp"] = p.units[s.unitID].exp, ["rank"] = p.units[s.unitID].rank,
                    ["unitKeys"] = JObject.FromObject(p.units[s.unitID].unitKeys), ["shareTimestamp"] = s.shareTimestamp,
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
